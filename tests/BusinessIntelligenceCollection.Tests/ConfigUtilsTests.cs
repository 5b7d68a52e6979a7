/*
 * Exercises ConfigUtils' static control configuration: saving it to bi_local.config and loading it
 * back only under the same serial, and how its blacklist, blocked flag and config time decide what
 * ValidateBIByConfig, FilterBlacklist and CheckForceUploadTime allow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BridaNix.Collection.ControlConfig;
using Xunit;

namespace BusinessIntelligenceCollection.Tests
{
    /// <summary>
    /// Shares the collection with the other static-state tests so xUnit never runs them in parallel
    /// with each other.
    /// </summary>
    [Collection(TestConfig.Collection)]
    public class ConfigUtilsTests
    {
        /// <summary>
        /// Blacklists subject 104, track ID T1 and model M1 under the given version and blocked
        /// flag.
        /// </summary>
        private static ControlCodeDto ServerConfig(int version, bool isBlockedUUID = false)
        {
            return new ControlCodeDto
            {
                ConfigVersion = version,
                IsBlockedUUID = isBlockedUUID,
                Blacklisted = new BlacklistField
                {
                    Subjects = new List<int> { 104 },
                    TrackIds = new List<string> { "T1" },
                    Models = new List<string> { "M1" },
                },
            };
        }

        [Fact]
        public void FirstRunSavesTheServerConfigAndLoadsItBack()
        {
            // A new process: no config loaded or reset yet.
            typeof(ConfigUtils).GetField("_controlConfig", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            string folder = TestConfig.NewFolder();
            ConfigUtils.ConfigPath = folder;
            ConfigUtils.SetSn = "SN-1";

            // The new folder holds no saved file yet, so loading fails.
            Assert.False(ConfigUtils.LoadConfig());
            ConfigUtils.UpdateConfig(ServerConfig(3));
            ConfigUtils.SaveConfig();
            Assert.True(File.Exists(Path.Combine(folder, "bi_local.config")));

            // Clearing memory first makes the next successful load prove the values came from the
            // file.
            ConfigUtils.ResetConfig();
            Assert.True(ConfigUtils.LoadConfig());
            ControlConfigField loaded = ConfigUtils.ControlConfig;
            Assert.Equal((3, 104, "T1", "M1"), (loaded.ConfigVersion, Assert.Single(loaded.Blacklisted.Subjects),
                Assert.Single(loaded.Blacklisted.TrackIds), Assert.Single(loaded.Blacklisted.Models)));

            ConfigUtils.SetSn = "SN-2";
            // The same file no longer loads under another serial.
            Assert.False(ConfigUtils.LoadConfig());
        }

        [Fact]
        public void ConfigDecidesWhatIsAllowed()
        {
            ConfigUtils.ResetConfig();
            // With no config loaded, any track ID and model pass and a forced upload is due.
            Assert.True(ConfigUtils.ValidateBIByConfig("T1", "M1"));
            Assert.True(ConfigUtils.CheckForceUploadTime());

            ConfigUtils.UpdateConfig(ServerConfig(3));
            // A listed track ID or a listed model alone is enough to reject.
            Assert.False(ConfigUtils.ValidateBIByConfig("T1", "other"));
            Assert.False(ConfigUtils.ValidateBIByConfig("other", "M1"));
            Assert.True(ConfigUtils.ValidateBIByConfig("other", "other"));
            Assert.False(ConfigUtils.FilterBlacklist(104));
            Assert.True(ConfigUtils.FilterBlacklist(105));
            // A config just received is not old enough to force an upload; set 170 hours back,
            // just below, it is.
            Assert.False(ConfigUtils.CheckForceUploadTime());

            ConfigUtils.ControlConfig.ConfigTime = DateTime.UtcNow.AddHours(-170).ToString("yyyy-MM-dd HH:mm:ss");
            Assert.True(ConfigUtils.CheckForceUploadTime());

            // The blocked flag rejects even a track ID and model that are not listed.
            ConfigUtils.UpdateConfig(ServerConfig(4, isBlockedUUID: true));
            Assert.False(ConfigUtils.ValidateBIByConfig("other", "other"));
        }
    }
}
