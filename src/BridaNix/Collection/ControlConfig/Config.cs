/*
 * Keeps one process-wide control config in static state. Server responses are merged into it, it
 * is stored as encrypted text in a file under ConfigPath, and it decides whether records pass and
 * whether an upload is forced. UpdateConfig only marks the config as changed, and SaveConfig
 * writes it only while that flag is set. ConfigPath and SetSn need to be set before SaveConfig or
 * LoadConfig, because those methods take the folder and the value passed to
 * AesDesktopEncryptDecrypt from them. A missing config, or one with version 0, counts as no server
 * setting: ValidateBIByConfig then lets everything through and CheckForceUploadTime asks for an
 * upload.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BridaNix.Collection.ControlConfig
{
    public class ConfigUtils
    {
        private const string _className = nameof(ConfigUtils);

        /// <summary>
        /// 168 hours. CheckForceUploadTime asks for an upload once the stored ConfigTime is older
        /// than this.
        /// </summary>
        const int _maxHours = 7 * 24; // 1 week
        /// <summary>
        /// A plain timestamp refresh in UpdateConfig asks for a save only when the previous
        /// ConfigTime is older than this. For example, a ConfigTime from 20 minutes ago is
        /// refreshed in memory but not written.
        /// </summary>
        const int _overUpdateMins = 30;   //30minutes

        /// <summary>
        /// Folder that holds CONFIG_FILE_NAME. SaveConfig writes nothing while this folder does not
        /// exist.
        /// </summary>
        private static string _configPath = string.Empty;
        /// <summary>
        /// Passed to AesDesktopEncryptDecrypt in both SaveConfig and LoadConfig.
        /// </summary>
        private static string _sn = string.Empty;

        /// <summary>
        /// Null until ResetConfig, a successful load or a first UpdateConfig with a server
        /// config; FilterBlacklist reads members of it before any null test.
        /// </summary>
        private static ControlConfigField _controlConfig;
        public static ControlConfigField ControlConfig
        {
            get
            {
                return _controlConfig;
            }
        }

        /// <summary>
        /// UpdateConfig sets this flag, and only a completed write in SaveConfig clears it.
        /// </summary>
        private static bool _isNeedStoreConfig = false;
        private const string CONFIG_FILE_NAME = "bi_local.config";
        public static string ConfigPath
        {
            get { return _configPath; }
            set { _configPath = value; }
        }

        public static string SetSn
        {
            set { _sn = value; }
        }

        /// <summary>
        /// Starts a default config with version 0 and a ConfigTime in the year 2000. Checks treat
        /// it as no server setting, and the next UpdateConfig sees its timestamp as stale.
        /// </summary>
        public static void ResetConfig()
        {
            _controlConfig = new ControlConfigField();
        }

        /// <summary>
        /// Merges a server response into the current config and sets the save flag; a null config
        /// takes a versioned server config, and any exception is swallowed and leaves the state
        /// as it was reached.
        /// </summary>
        public static void UpdateConfig(ControlCodeDto dto)
        {
            try
            {
                // Becomes true when ConfigTime is missing, cannot be parsed, or is more than 30
                // minutes old. The default "2000-01-01 00:00:00" always gives true.
                bool isNeedUpdateTime = false;
                DateTime lastUpdateTime;
                if (DateTime.TryParse(_controlConfig?.ConfigTime, out lastUpdateTime))
                {
                    if (DateTime.UtcNow > lastUpdateTime + TimeSpan.FromMinutes(_overUpdateMins))
                    {
                        isNeedUpdateTime = true;
                    }
                }
                else
                {
                    isNeedUpdateTime = true;
                }

                //server response is null or server is no setting -> update timestamp
                if (dto == null || dto.ConfigVersion == 0)
                {
                    // When there is no response, or the server has no setting, only the timestamp
                    // is refreshed, and it is saved only if the old one was stale.
                    _controlConfig.ConfigTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                    _isNeedStoreConfig = isNeedUpdateTime;
                }
                else if (_controlConfig == null || _controlConfig.ConfigVersion == 0)
                {
                    // Any versioned response fully replaces a missing or version-0 config, and it
                    // is always saved.
                    _controlConfig = new ControlConfigField
                    {
                        ConfigVersion = dto.ConfigVersion,
                        Blacklisted = dto.Blacklisted,
                        UploadPeriod = dto.UploadPeriod,
                        ConfigTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                        IsBlockedUUID = dto.IsBlockedUUID
                    };

                    _isNeedStoreConfig = true;
                }
                else if (_controlConfig.ConfigVersion != dto.ConfigVersion)
                {
                    // Any version difference, higher or lower, replaces every field from the
                    // response. Nothing from the old config is kept.
                    _controlConfig = new ControlConfigField
                    {
                        ConfigVersion = dto.ConfigVersion,
                        Blacklisted = dto.Blacklisted,
                        UploadPeriod = dto.UploadPeriod,
                        ConfigTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                        IsBlockedUUID = dto.IsBlockedUUID
                    };

                    _isNeedStoreConfig = true;
                }
                else
                {
                    // When the version matches, fields from the response are ignored and only the
                    // timestamp moves forward.
                    _controlConfig.ConfigTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                    _isNeedStoreConfig = isNeedUpdateTime;
                }
            }
            catch (Exception ex)
            {
            }
        }

        public static void SaveConfig()
        {
            try
            {
                if (!_isNeedStoreConfig)
                    return;

                // If the folder is missing, the flag stays set, so a later call writes the file
                // once the folder exists.
                if (Directory.Exists(_configPath))
                {
                    var configFileName = Path.Combine(_configPath, CONFIG_FILE_NAME);
                    if (_controlConfig != null)
                    {
                        // The file holds the encrypted form of the JSON, not the JSON itself.
                        var configStr = JsonSerializer.ToJSON<ControlConfigField>(_controlConfig);
                        BusinessIntelligenceCollection.Collection.AesDesktopEncryptDecrypt encryptDecrypt = new BusinessIntelligenceCollection.Collection.AesDesktopEncryptDecrypt(_sn);
                        var encConfigStr = encryptDecrypt.Encrypt(configStr);

                        File.WriteAllText(configFileName, encConfigStr);
                        // This is cleared only after WriteAllText returns. An exception goes to
                        // the catch block with the flag still set.
                        _isNeedStoreConfig = false;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns true only when the file decrypts and deserializes into a config with a nonzero
        /// version. Otherwise it returns false, either through the catch block or at the end.
        /// </summary>
        public static bool LoadConfig()
        {
            try
            {
                string configFileName = string.Empty;

                // When the folder does not exist, configFileName stays empty, the StreamReader
                // constructor throws, and the catch block returns false.
                if (Directory.Exists(_configPath))
                {
                    configFileName = Path.Combine(_configPath, CONFIG_FILE_NAME);
                    if (!File.Exists(configFileName))
                        return false;
                }

                string encConfigStr = string.Empty;
                using (StreamReader reader = new StreamReader(configFileName))
                {
                    encConfigStr = reader?.ReadToEnd();
                    if (encConfigStr != null)
                    {
                        BusinessIntelligenceCollection.Collection.AesDesktopEncryptDecrypt encryptDecrypt = new BusinessIntelligenceCollection.Collection.AesDesktopEncryptDecrypt(_sn);
                        var configStr = encryptDecrypt.Decrypt(encConfigStr);

                        // Replaces _controlConfig before the version check, so a stored version-0
                        // config stays in memory even though false is returned.
                        _controlConfig = JsonSerializer.DeserializeJSon<ControlConfigField>(configStr);

                        if (_controlConfig != null && _controlConfig.ConfigVersion != 0)
                        {
                            reader?.Close();
                            return true;
                        }
                    }
                    reader?.Close();
                }
            }
            catch (Exception ex)
            {
            }

            return false;
        }

        /// <summary>
        /// Returns false when subjectNo is in the subject blacklist and true otherwise. An empty
        /// list passes every subject.
        /// </summary>
        public static bool FilterBlacklist(int subjectNo)
        {
            var blacklist = _controlConfig.Blacklisted.Subjects;
            foreach (var blackSubjectNo in blacklist)
            {
                if (subjectNo == blackSubjectNo)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool ValidateBIByConfig(string trackID, string model)
        {
            try
            {
                // With no config, or version 0, every record passes.
                if (_controlConfig == null || _controlConfig.ConfigVersion == 0)
                    return true;

                // A blocked UUID rejects every record, whatever its track ID or model.
                if(_controlConfig.IsBlockedUUID)
                {
                    return false;
                }

                // Each list is scanned in its own try block, so an exception while scanning
                // TrackIds, such as a null list, still lets Models be checked.
                try
                {
                    foreach (var blackTrackID in _controlConfig.Blacklisted.TrackIds)
                    {
                        if (trackID == blackTrackID)
                        {
                            return false;
                        }
                    }

                }catch (Exception ex)
                {

                }
                try
                {
                    foreach(var blackModel in _controlConfig.Blacklisted.Models) 
                    {
                        if (model == blackModel)
                        { 
                            return false; 
                        }
                    }
                }
                catch (Exception ex)
                {

                }

            }
            catch (Exception ex)
            {

            }

            return true;
        }
        /// <summary>
        /// Returns true when there is no config, when ConfigTime cannot be parsed, or when it is
        /// more than 168 hours old. For example, a stamp 8 days old gives true and one 6 days old
        /// gives false.
        /// </summary>
        public static bool CheckForceUploadTime()
        {
            if (_controlConfig == null || _controlConfig.ConfigVersion == 0)
                return true;

            DateTime lastUpdateTime;
            if (DateTime.TryParse(_controlConfig?.ConfigTime, out lastUpdateTime))
            {
                if (DateTime.UtcNow > lastUpdateTime + TimeSpan.FromHours(_maxHours))
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Server response. Its default version of 0 makes UpdateConfig only refresh the timestamp.
    /// </summary>
    public class ControlCodeDto
    {
        public int ConfigVersion { get; set; }
        public int UploadPeriod { get; set; }
        public BlacklistField Blacklisted { get; set; }

        public bool IsBlockedUUID { get; set; }

        public ControlCodeDto()
        {
            ConfigVersion = 0;
            UploadPeriod = 1;
            Blacklisted = new BlacklistField();

            IsBlockedUUID = false;
        }
    }

    /// <summary>
    /// In-memory and persisted config. It adds ConfigTime, written as UTC in "yyyy-MM-dd HH:mm:ss".
    /// </summary>
    public class ControlConfigField
    {
        public int ConfigVersion { get; set; }
        public int UploadPeriod { get; set; }
        public BlacklistField Blacklisted { get; set; }

        public string ConfigTime { get; set; }


        public bool IsBlockedUUID { get; set; }
        public ControlConfigField()
        {
            ConfigVersion = 0;
            UploadPeriod = 1;
            Blacklisted = new BlacklistField();
            ConfigTime = "2000-01-01 00:00:00";
            IsBlockedUUID = false;
        }
    }

    /// <summary>
    /// Lists start empty, not null, so a default config passes every subject, track ID and model.
    /// </summary>
    public class BlacklistField
    {
        public List<int> Subjects { get; set; } 
        public List<string> TrackIds { get; set; }
        public List<string> Models { get; set; }

        public BlacklistField()
        {
            Subjects = new List<int>();
            TrackIds = new List<string>();
            Models = new List<string>();
        }
    }
}
