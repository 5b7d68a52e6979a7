/*
 * Drives event recording end to end. The dispatcher's service manager writes rows to the SQLite
 * store BI.bidb, merging repeated events, filling in the user configuration and trimming the
 * oldest rows past a cap. RecorderStrategyV1 writes AES-encrypted .abi files keyed by the device
 * ID, either at once for NoWait sends or after a delay for queued ones. The tests share static
 * state, so each sets the configuration it needs and gives the recorder a fresh folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BridaNix.Collection.Recorder;
using BusinessIntelligenceCollection.Collection;
using Dapper;
using Microsoft.Data.Sqlite;
using Xunit;

namespace BusinessIntelligenceCollection.Tests
{
    [Collection(TestConfig.Collection)]
    public class RecorderTests
    {
        private static SqliteConnection Store(string folder)
        {
            // The code joins paths for Windows, so on Linux the store lands beside the folder.
            var connection = new SqliteConnection("data source=" + folder + "\\BI.bidb");
            connection.Open();
            return connection;
        }

        private static BITrackingManager ManagerAt(string folder)
        {
            BITrackingManager manager = BusinessIntelligenceWin32Dispatcher.Context.GetInstance(TrackingManagerID.Service);
            // The manager is one shared instance, so each test repoints its IOStaff at its own
            // folder.
            manager.IOStaff = new RecorderIOStaff(folder);
            return manager;
        }

        [Fact]
        public async Task DispatcherRecordsEventsWithTheUserConfiguration()
        {
            TestConfig.Set(ConfigType.Language, "de-DE");
            TestConfig.Set(ConfigType.CallerAppVersion, "2.0");
            TestConfig.Set(ConfigType.CallerServiceVersion, "3.0");
            // GetInstance and GetTrackingManager hand back the same object.
            Assert.Same(BusinessIntelligenceWin32Dispatcher.Context.GetInstance(TrackingManagerID.Service),
                BusinessIntelligenceWin32Dispatcher.Context.GetTrackingManager(TrackingManagerID.Service));
            string folder = TestConfig.NewFolder();
            BITrackingManager manager = ManagerAt(folder);

            // Four sends: two basic ones with counts 2 and 3, an extended one with app ID "7", and
            // one whose app ID "seven" is not a number.
            Assert.Equal(BIErrorCode.Success, await manager.BISendEvent(BI_SUBJECTS.MYASUS_MAIN, "launch", (BI_BEHAVIOR)1, (BI_PAGES)1, 2));
            Assert.Equal(BIErrorCode.Success, await manager.BISendEventNoWait(BI_SUBJECTS.MYASUS_MAIN, "launch", (BI_BEHAVIOR)1, (BI_PAGES)1, 3));
            Assert.Equal(BIErrorCode.Success, await manager.BISendEventExt(BI_SUBJECTS.MYASUS_SETTING, "toggle", (BI_BEHAVIOR)2, (BI_PAGES)3, "7", "dark"));
            Assert.Equal(BIErrorCode.Success, await manager.BISendEventExtNoWait(BI_SUBJECTS.MYASUS_SETTING, "toggle", (BI_BEHAVIOR)2, (BI_PAGES)3, "seven", "dark"));

            using (SqliteConnection connection = Store(folder))
            {
                var rows = connection.Query<(int Subject, int AppId, string Label, int Count, string Lang, string CallerAppVer, string CallerServiceVer)>(
                    "SELECT Subject, AppId, Label, Count, Lang, CallerAppVer, CallerServiceVer FROM BIData ORDER BY Subject").ToList();
                // The two basic sends merge into one row for subject 104 with count 2 + 3 = 5, app
                // ID 5 and an empty label. The row for 107 carries app ID 7 and count 1, so the
                // "seven" send, though it answered Success, left no row and added no count.
                Assert.Equal(new List<(int, int, string, int, string, string, string)>
                {
                    (104, 5, "", 5, "de-DE", "2.0", "3.0"),
                    (107, 7, "dark", 1, "de-DE", "2.0", "3.0"),
                }, rows);
            }
        }

        [Fact]
        public async Task StoreTrimsTheOldestRowsPastTheCap()
        {
            string folder = TestConfig.NewFolder();
            BITrackingManager manager = ManagerAt(folder);
            await manager.BISendEvent(BI_SUBJECTS.MYASUS_MAIN, "newest", (BI_BEHAVIOR)1, (BI_PAGES)1);
            using (SqliteConnection connection = Store(folder))
            {
                // A recursive query adds 5000 rows, old1 to old5000, timed one minute apart from
                // 2000-01-01, all older than the newest event.
                connection.Execute(@"WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < @Rows)
INSERT INTO BIData (GUID, ClientTime, Subject, Category, AppId, Action, Page, Label, Count)
SELECT 'old' || i, datetime(@Start, '+' || i || ' minutes'), 1, 'old', 5, 1, 1, '', 1 FROM n", new { Rows = 5000, Start = "2000-01-01" });

                await manager.BISendEvent(BI_SUBJECTS.MYASUS_MAIN, "trigger", (BI_BEHAVIOR)1, (BI_PAGES)1);

                // After the trigger the store held 5002 rows; trimming by ClientTime removed the
                // 501 oldest, old1 to old501, leaving 4501 with old502 first and the newest event
                // kept.
                Assert.Equal(4501, connection.ExecuteScalar<int>("SELECT COUNT(*) FROM BIData"));
                Assert.Equal("old502", connection.ExecuteScalar<string>("SELECT GUID FROM BIData ORDER BY ClientTime LIMIT 1"));
                Assert.Equal(1, connection.ExecuteScalar<int>("SELECT COUNT(*) FROM BIData WHERE Category = 'newest'"));
            }
        }

        [Fact]
        public async Task NoWaitSendWritesOneEncryptedAbi()
        {
            TestConfig.Set(ConfigType.DeviceID, "DEVICE-V1");
            string parent = TestConfig.NewFolder();
            // A V1 recorder with its own folder, used directly rather than through the
            // dispatcher's manager.
            var recorder = new RecorderStrategyV1(new RecorderIOStaff(Path.Combine(parent, "v1")));

            Assert.Equal(BIErrorCode.Success, await recorder.BISendEventExtNoWait(BI_SUBJECTS.GlideX_Win, "share", (BI_BEHAVIOR)4, (BI_PAGES)2, "9", "file"));

            // The .abi file is looked for in the parent folder, not in v1.
            string[] lines = File.ReadAllLines(Assert.Single(Directory.GetFiles(parent, "*.abi")));
            var aes = new AesDesktopEncryptDecrypt("DEVICE-V1");
            // Each line is one encrypted record, decrypted with the device ID as key: the
            // configuration first, then the event.
            Assert.Equal(2, lines.Length);
            Assert.Contains("\"DeviceID\":\"DEVICE-V1\"", aes.Decrypt(lines[0]));
            Assert.Contains("\"Category\":\"share\"", aes.Decrypt(lines[1]));
        }

        [Fact]
        public async Task QueuedSendsShareOneAbiOnceTheWriterWindowCloses()
        {
            TestConfig.Set(ConfigType.DeviceID, "DEVICE-V1");
            string parent = TestConfig.NewFolder();
            var recorder = new RecorderStrategyV1(new RecorderIOStaff(Path.Combine(parent, "v1")));

            Assert.Equal(BIErrorCode.Success, await recorder.BISendEvent(BI_SUBJECTS.GlideX_Win, "first", (BI_BEHAVIOR)1, (BI_PAGES)1));
            Assert.Equal(BIErrorCode.Success, await recorder.BISendEventExt(BI_SUBJECTS.GlideX_Win, "second", (BI_BEHAVIOR)1, (BI_PAGES)1, "9", "x"));
            // Queued sends return Success before anything reaches disk.
            Assert.Empty(Directory.GetFiles(parent, "*.abi"));

            // Polls every 100 ms for up to 200 tries, about 20 seconds, until the .abi file
            // appears.
            for (int i = 0; i < 200 && Directory.GetFiles(parent, "*.abi").Length == 0; i++)
            {
                await Task.Delay(100);
            }

            string[] lines = File.ReadAllLines(Assert.Single(Directory.GetFiles(parent, "*.abi")));
            var aes = new AesDesktopEncryptDecrypt("DEVICE-V1");
            // Once the .abi exists no .rcd file is left, and its three lines hold the
            // configuration followed by both events in send order.
            Assert.Empty(Directory.GetFiles(parent, "*.rcd"));
            Assert.Equal(3, lines.Length);
            Assert.Contains("\"Category\":\"first\"", aes.Decrypt(lines[1]));
            Assert.Contains("\"Category\":\"second\"", aes.Decrypt(lines[2]));
        }

        [Fact]
        public async Task UnconfiguredStaffAnswersUninit()
        {
            // Creating a directory from an empty string throws, so IsConfig stays false and both
            // send kinds answer Uninit.
            var recorder = new RecorderStrategyV1(new RecorderIOStaff(string.Empty));

            Assert.Equal(BIErrorCode.Uninit, await recorder.BISendEventNoWait(BI_SUBJECTS.GlideX_Win, "x", (BI_BEHAVIOR)1, (BI_PAGES)1));
            Assert.Equal(BIErrorCode.Uninit, await recorder.BISendEvent(BI_SUBJECTS.GlideX_Win, "x", (BI_BEHAVIOR)1, (BI_PAGES)1));
        }
    }
}
