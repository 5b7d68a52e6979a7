/*
 * Checks that values set through the dispatcher land in the shared UserConfiguration, that the
 * UUID generator returns distinct standard GUIDs, and that BITrackingEventDataSet survives a
 * protobuf round trip while its equality ignores count and GUID.
 */
using System;
using System.IO;
using BusinessIntelligenceCollection.Collection;
using BusinessIntelligenceCollection.ProtoBuf;
using BusinessIntelligenceCollection.ProxyImpl;
using Xunit;

namespace BusinessIntelligenceCollection.Tests
{
    [Collection(TestConfig.Collection)]
    public class ConfigurationTests
    {
        [Fact]
        public void SetUserConfigReachesTheConfiguration()
        {
            // TestConfig.Set waits for the change notification, so the reads below see every
            // value.
            TestConfig.Set(ConfigType.Language, "fr-FR");
            TestConfig.Set(ConfigType.CallerAppVersion, "1.2");
            TestConfig.Set(ConfigType.CallerServiceVersion, "3.4");
            TestConfig.Set(ConfigType.DeviceID, "DEV-1");
            TestConfig.Set(ConfigType.GdprFlag, true);
            // A value that is not a boolean leaves the earlier true in place, yet still raises the
            // notification Set waits for.
            TestConfig.Set(ConfigType.GdprFlag, "not a boolean");

            UserConfiguration configuration = IUserConfiguration.Context.ConfigurationInfo;
            Assert.Equal(("fr-FR", "1.2", "3.4", "DEV-1", true),
                (configuration.UILanguage, configuration.CallerAppVersion, configuration.CallerServiceVersion, configuration.DeviceID, configuration.GdprFlag));
        }

        [Fact]
        public void UUIDGeneratorGivesDistinctGuids()
        {
            string first = BusinessIntelligenceWin32Dispatcher.Context.BIUUIDGenerator();
            string second = BusinessIntelligenceWin32Dispatcher.Context.BIUUIDGenerator();

            // Format "D" means 32 hex digits in hyphen-separated groups.
            Assert.True(Guid.TryParseExact(first, "D", out _));
            Assert.NotEqual(first, second);
        }

        [Fact]
        public void EventDataSetRoundTripsAndComparesIdentifyingFieldsOnly()
        {
            var original = new BITrackingEventDataSet
            {
                EventSubject = 104, EventCategory = "launch", EventAppID = 5, EventAction = 1, EventPage = 2,
                EventCount = 3, EventLabel = "label", GUID = "guid", EventClientTime = new DateTime(2026, 1, 2, 3, 4, 5), Reserved = "r",
            };
            var stream = new MemoryStream();
            global::ProtoBuf.Serializer.Serialize(stream, original);
            // Rewinds the stream so deserialization reads from the start.
            stream.Position = 0;
            BITrackingEventDataSet copy = global::ProtoBuf.Serializer.Deserialize<BITrackingEventDataSet>(stream);

            // myFormatVer is never set above but comes back as 3.
            Assert.Equal((104, "launch", 5, 1, 2, 3, "label", 3, "guid", original.EventClientTime, "r"),
                (copy.EventSubject, copy.EventCategory, copy.EventAppID, copy.EventAction, copy.EventPage, copy.EventCount,
                copy.EventLabel, copy.myFormatVer, copy.GUID, copy.EventClientTime, copy.Reserved));

            // Changing count and GUID keeps the sets equal through ==, != and Equals alike;
            // changing the label breaks equality.
            copy.EventCount = 9;
            copy.GUID = "other";
            Assert.True(original == copy && !(original != copy) && original.Equals(copy));
            copy.EventLabel = "changed";
            Assert.True(original != copy && !(original == copy) && !original.Equals(copy));
        }
    }
}
