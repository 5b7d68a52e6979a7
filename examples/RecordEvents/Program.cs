/*
 * Configures the shared dispatcher context with a device ID, language and caller version, then
 * takes its service tracking manager. With an argument, it points the manager at that folder
 * first. It then sends one basic and one extended event and prints both result codes and the store
 * path.
 */
using System;
using BridaNix.Collection.Recorder;
using BusinessIntelligenceCollection;
using BusinessIntelligenceCollection.Collection;

namespace RecordEvents
{
    /// <summary>
    /// Records one basic and one Ext event through the dispatcher: RecordEvents [folder]
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            BusinessIntelligenceWin32Dispatcher bi = BusinessIntelligenceWin32Dispatcher.Context;
            bi.SetUserConfig(ConfigType.DeviceID, "ABCDEF00000");
            bi.SetUserConfig(ConfigType.Language, "en-US");
            bi.SetUserConfig(ConfigType.CallerAppVersion, "1.0.0");

            BITrackingManager manager = bi.GetInstance(TrackingManagerID.Service);
            if (args.Length > 0)
            {
                // Only with an argument; otherwise the manager keeps whatever IOStaff it already
                // has.
                manager.IOStaff = new RecorderIOStaff(args[0]);
            }

            // Result blocks until each send finishes, so the printed codes are final.
            BIErrorCode basic = manager.BISendEvent(BI_SUBJECTS.MYASUS_MAIN, "launch", (BI_BEHAVIOR)1, (BI_PAGES)1).Result;
            BIErrorCode ext = manager.BISendEventExt(BI_SUBJECTS.MYASUS_SETTING, "toggle", (BI_BEHAVIOR)2, (BI_PAGES)3, "5", "dark-mode").Result;
            Console.WriteLine("BISendEvent: " + basic);
            Console.WriteLine("BISendEventExt: " + ext);
            Console.WriteLine("Store: " + manager.IOStaff.Location + "\\BI.bidb");
        }
    }
}
