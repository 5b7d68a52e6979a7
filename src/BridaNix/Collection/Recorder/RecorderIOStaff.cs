using System;
using System.IO;

namespace BridaNix.Collection.Recorder
{
    /// <summary>
    /// EventRecorder IO staff: the folder events are written to.
    /// </summary>
    public class RecorderIOStaff
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RecorderIOStaff"/> class and creates the folder.
        /// </summary>
        /// <param name="location">Folder of the recorded events</param>
        public RecorderIOStaff(string location)
        {
            this.Location = location;
            try
            {
                Directory.CreateDirectory(location);
                this.IsConfig = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the folder of the recorded events.
        /// </summary>
        public string Location { get; }

        /// <summary>
        /// Gets a value indicating whether the folder is ready for writing.
        /// </summary>
        public bool IsConfig { get; }
    }
}
