using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace BridaNix.Collection
{
    /// <summary>
    /// JSON Serializer
    /// </summary>
    public static class JsonSerializer
    {
        /// <summary>
        /// The method of generic type.
        /// Serializes Object into a json string.
        /// </summary>
        public static string ToJSON<T>(T obj)
        {
            // Any failure to build or run the serializer is swallowed, so an empty string means
            // the object could not be written; callers cannot tell that apart from real output.
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                using (MemoryStream stream = new MemoryStream())
                {
                    serializer.WriteObject(stream, obj);
                    // stream.Length is read as int, so the whole buffer is decoded; the serializer
                    // writes UTF-8, which is why UTF8 decoding is used.
                    return Encoding.UTF8.GetString(stream.ToArray(), 0, (int)stream.Length);
                }
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// The method of generic type.
        /// Deserialize JSON string into instance.
        /// </summary>
        public static T DeserializeJSon<T>(string jsonString)
        {
            // On any parse failure the caller gets default(T), null for reference types, rather
            // than an exception.
            var obj = default(T);
            try
            {
                DataContractJsonSerializer ds = new DataContractJsonSerializer(typeof(T));
                // A null jsonString throws inside the try and so also yields default(T).
                MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
                obj = (T)ds.ReadObject(stream);
                return obj;
            }
            catch (Exception)
            {
            }

            return obj;
        }
    }
}
