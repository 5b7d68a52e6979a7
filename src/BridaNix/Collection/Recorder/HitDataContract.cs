using System;
using System.Runtime.Serialization;
using BusinessIntelligenceCollection.Collection;

namespace BridaNix.Collection.Recorder
{
    /// <summary>
    /// Hit data contract string builder.
    /// </summary>
    internal static class HitDataContract
    {
        /// <summary>
        /// Event data contract string builder
        /// </summary>
        /// <param name="subject">BI subject category</param>
        /// <param name="category">user-customized category</param>
        /// <param name="action">user action</param>
        /// <param name="page">page from which the above action is executed</param>
        /// <param name="appId">The specific feature component associated with the user's action</param>
        /// <param name="label">Extension field usage. The Ex-fields of specific business logic events</param>
        /// <param name="count">The repeated times of the same event</param>
        /// <returns>EventDataContract JSON</returns>
        internal static string Builder(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, string appId, string label, uint count)
        {
            using (EventDataContract eventData = new EventDataContract((int)subject, category, (int)action, (int)page, appId, label, count))
            {
                return eventData.Serializer();
            }
        }

        /// <summary>
        /// Client-side configuration data contract string builder
        /// </summary>
        /// <param name="configuration">Configuration</param>
        /// <returns>UserConfigurationDataContract JSON</returns>
        internal static string Builder(UserConfiguration configuration)
        {
            using (UserConfigurationDataContract configurationData = new UserConfigurationDataContract(configuration))
            {
                return configurationData.Serializer();
            }
        }
    }

    /// <summary>
    /// Event data contract.
    /// </summary>
    [DataContract]
    internal sealed class EventDataContract : IDisposable
    {
        public EventDataContract(int subject, string category, int action, int page, string appId, string label, uint count)
        {
            Subject = subject;
            Category = category;
            Action = action;
            Page = page;
            AppId = appId;
            Label = label;
            Count = count;
        }

        [DataMember]
        public int Subject { get; set; }
        [DataMember]
        public string Category { get; set; }
        [DataMember]
        public int Action { get; set; }
        [DataMember]
        public int Page { get; set; }
        [DataMember]
        public string AppId { get; set; }
        [DataMember]
        public string Label { get; set; }
        [DataMember]
        public uint Count { get; set; }

        /// <summary>
        /// Serialize the contract to JSON.
        /// </summary>
        /// <returns>JSON string</returns>
        public string Serializer()
        {
            return JsonSerializer.ToJSON(this);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Client-side configuration data contract.
    /// </summary>
    [DataContract]
    internal sealed class UserConfigurationDataContract : IDisposable
    {
        public UserConfigurationDataContract(UserConfiguration configuration)
        {
            UILanguage = configuration.UILanguage;
            CallerAppVersion = configuration.CallerAppVersion;
            CallerServiceVersion = configuration.CallerServiceVersion;
            CallerOSVersion = configuration.CallerOSVersion;
            DeviceID = configuration.DeviceID;
            GdprFlag = configuration.GdprFlag;
            DeviceProductType = configuration.DeviceProductType;
            // Written as text: the JSON serializer fails on an unset date east of UTC.
            ManufacturingDate = configuration.ManufacturingDate.ToString("yyyy-MM-dd HH:mm:ss");
        }

        [DataMember]
        public string UILanguage { get; set; }
        [DataMember]
        public string CallerAppVersion { get; set; }
        [DataMember]
        public string CallerServiceVersion { get; set; }
        [DataMember]
        public string CallerOSVersion { get; set; }
        [DataMember]
        public string DeviceID { get; set; }
        [DataMember]
        public bool GdprFlag { get; set; }
        [DataMember]
        public int DeviceProductType { get; set; }
        [DataMember]
        public string ManufacturingDate { get; set; }

        /// <summary>
        /// Serialize the contract to JSON.
        /// </summary>
        /// <returns>JSON string</returns>
        public string Serializer()
        {
            return JsonSerializer.ToJSON(this);
        }

        public void Dispose()
        {
        }
    }
}
