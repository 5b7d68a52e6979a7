using System;
using System.Text;
using BusinessIntelligenceCollection;
using BusinessIntelligenceCollection.Collection;
using ProxyImpl = BusinessIntelligenceCollection.ProxyImpl;

namespace BridaNix.Collection.Recorder
{
    /// <summary>
    /// BI event data build class.
    /// </summary>
    internal sealed class BIEventDataBuilder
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
        /// <returns>EventDataContract String</returns>
        internal static string EventDataBuilder(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, string appId, string label, uint count)
        {
            try
            {
                // The contract is disposable, so it is wrapped in using and released even when
                // encryption fails.
                using (EventDataContract eventData = new EventDataContract((int)subject, category, (int)action, (int)page, appId, label, count))
                {
                    // Get encryption context
                    AesDesktopEncryptDecrypt aesEd = new AesDesktopEncryptDecrypt(ProxyImpl.IUserConfiguration.Context.DeviceID);
                    return aesEd.Encrypt(eventData.Serializer());
                }
            }
            catch (Exception)
            {
            }

            // An empty string signals that building or encrypting failed.
            return string.Empty;
        }

        /// <summary>
        /// Client-side configuration data contract string builder
        /// </summary>
        /// <returns>UserConfigurationDataContract String</returns>
        internal static string EventConfigBuilder(UserConfiguration configuration)
        {
            try
            {
                using (UserConfigurationDataContract configurationData = new UserConfigurationDataContract(configuration))
                {
                    // Get encryption context
                    AesDesktopEncryptDecrypt aesEd = new AesDesktopEncryptDecrypt(ProxyImpl.IUserConfiguration.Context.DeviceID);
                    return aesEd.Encrypt(configurationData.Serializer());
                }
            }
            catch (Exception)
            {
            }

            // Any failure yields an empty string rather than an exception.
            return string.Empty;
        }

        /// <summary>
        /// Event data builder.
        /// </summary>
        /// <param name="configuration">Configuration.</param>
        /// <param name="subject">BI subject category</param>
        /// <param name="category">user-customized category</param>
        /// <param name="action">user action</param>
        /// <param name="page">page from which the above action is executed</param>
        /// <param name="appId">The specific feature component associated with the user's action</param>
        /// <param name="label">Extension field usage. The Ex-fields of specific business logic events</param>
        /// <param name="count">The repeated times of the same event</param>
        /// <returns>BIEventData.</returns>
        internal static BIEventData EventBuilder(UserConfiguration configuration, BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, string appId, string label, uint count)
        {
            try
            {
                BIEventData data = new BIEventData()
                {
                    GUID = Guid.NewGuid().ToString("D"),
                    ClientTime = new DateTime(DateTime.UtcNow.Ticks),
                    DeviceUUID = "TBD", // private info, this version not support.
                    Model = "TBD", // private info, this version will not support --  remove
                    ProductType = configuration.DeviceProductType,
                    CallerAppName = "TBD", // instead of Params[3] -- because C# Cant gather
                    ManufacturingDate = configuration.ManufacturingDate,
                    Lang = configuration.UILanguage,
                    CallerAppVer = configuration.CallerAppVersion,
                    CallerOSVer = configuration.CallerOSVersion,
                    CallerServiceVer = configuration.CallerServiceVersion,
                    Subject = (int)subject,
                    Category = category,
                    AppId = int.Parse(appId),
                    Action = (int)action,
                    Page = (int)page,
                    Label = label,
                    Count = (int)count,
                    Reserved = string.Empty, // private info -- not support this version
                };

                data.Hash = EncryptHashData(data);

                return data;
            }
            catch (Exception)
            {
            }

            // Null tells the writer to skip the event, and it reports Success.
            return null;
        }

        /// <summary>
        /// Encrypt hash data.
        /// </summary>
        /// <param name="biData">BI event data.</param>
        /// <returns>Hash string.</returns>
        private static string EncryptHashData(BIEventData biData)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(biData.Subject);
            stringBuilder.Append(";");
            stringBuilder.Append(biData.Page);
            stringBuilder.Append(";");
            stringBuilder.Append(biData.Action);
            stringBuilder.Append(";");
            stringBuilder.Append(biData.AppId);
            stringBuilder.Append(";");
            stringBuilder.Append(biData.Category);
            stringBuilder.Append(";");
            stringBuilder.Append(biData.Label);
            stringBuilder.Append(";");
            // Milliseconds are included so events in the same second still hash differently.
            stringBuilder.Append(biData.ClientTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            stringBuilder.Append(";");
            stringBuilder.Append(biData.CallerAppVer);
            // The trailing separator is part of the hashed text, so removing it changes every
            // hash.
            stringBuilder.Append(";");

            // Get encryption context
            AesDesktopEncryptDecrypt aesEd = new AesDesktopEncryptDecrypt(ProxyImpl.IUserConfiguration.Context.DeviceID);
            return aesEd.Encrypt(stringBuilder.ToString());
        }
    }
}
