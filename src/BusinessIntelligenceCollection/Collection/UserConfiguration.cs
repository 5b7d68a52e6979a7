using System;

namespace BusinessIntelligenceCollection.Collection
{
    /// <summary>
    /// The host configuration that every recorded event carries.
    /// </summary>
    public abstract class UserConfiguration
    {
        /// <summary>
        /// Gets the UI language.
        /// </summary>
        public string UILanguage { get; protected set; } = string.Empty;

        /// <summary>
        /// Gets the caller app version.
        /// </summary>
        public string CallerAppVersion { get; protected set; } = string.Empty;

        /// <summary>
        /// Gets the caller service version.
        /// </summary>
        public string CallerServiceVersion { get; protected set; } = string.Empty;

        /// <summary>
        /// Gets the caller OS version.
        /// </summary>
        public string CallerOSVersion { get; protected set; } = Environment.OSVersion.Version.ToString();

        /// <summary>
        /// Gets the device ID; it keys the encryption of the recorded data.
        /// </summary>
        public string DeviceID { get; protected set; } = string.Empty;

        /// <summary>
        /// Gets the GDPR flag.
        /// </summary>
        public bool GdprFlag { get; protected set; }

        /// <summary>
        /// Gets the device product type.
        /// </summary>
        public int DeviceProductType { get; protected set; }

        /// <summary>
        /// Gets the device manufacturing date.
        /// </summary>
        public DateTime ManufacturingDate { get; protected set; }
    }
}
