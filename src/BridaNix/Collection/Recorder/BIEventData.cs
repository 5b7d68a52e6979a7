using System;

namespace BridaNix.Collection.Recorder
{
    /// <summary>
    /// BIEventData.
    /// </summary>
    internal class BIEventData
    {
        /// <summary>
        /// Gets or sets the GUID.
        /// Note : Server team want String not GUID
        /// </summary>
        public string GUID { get; set; }

        /// <summary>
        /// Gets or sets the maybe false logging time
        /// </summary>
        public DateTime ClientTime { get; set; }

        /// <summary>
        /// Gets or sets the BIOS serial number
        /// </summary>
        public string SN { get; set; } = "n/a"; // only intel supplier will give us this -- for us at present use default value.

        /// <summary>
        /// Gets or sets the device UUID
        /// </summary>
        public string DeviceUUID { get; set; }

        /// <summary>
        /// Gets or sets the device product model name
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Gets or sets the product type
        /// PRODUCT_TYPE (int, win32)
        /// </summary>
        public int ProductType { get; set; }

        /// <summary>
        /// Gets or sets the caller app name.
        /// </summary>
        public string CallerAppName { get; set; }
        /// <summary>
        /// Fields from ManufacturingDate on are copied from the user configuration when the event
        /// is built.
        /// </summary>
        public DateTime ManufacturingDate { get; set; }
        public string Lang { get; set; }
        public string CallerAppVer { get; set; }
        public string CallerServiceVer { get; set; }
        public string CallerOSVer { get; set; }

        /// <summary>
        /// Gets or sets the BI subject.
        /// </summary>
        public int Subject { get; set; }
        public string Category { get; set; }
        /// <summary>
        /// AppId is stored as an int, so appId strings must parse as a whole number.
        /// </summary>
        public int AppId { get; set; }
        public int Action { get; set; }
        public int Page { get; set; }
        /// <summary>
        /// Count is the number of merged repeats; it is added to when events are combined.
        /// </summary>
        public int Count { get; set; }
        public string Label { get; set; }
        public string Reserved { get; set; }
        /// <summary>
        /// Hash holds an encrypted digest of the identifying fields, set by the builder.
        /// </summary>
        public string Hash { get; set; }
    }
}
