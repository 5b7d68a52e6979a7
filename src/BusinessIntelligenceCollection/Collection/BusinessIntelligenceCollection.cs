using System;
using System.Collections.Concurrent;
using System.IO;
using Microsoft.Data.Sqlite;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using BridaNix.Collection.Recorder;

[assembly: InternalsVisibleTo("BusinessIntelligenceCollection.Tests")]

namespace BusinessIntelligenceCollection.Collection
{
    /// <summary>
    /// Numbers are grouped in ranges per product family, with 100s for the companion app, 1000s for
    /// the screen tools, 6000s for the creator line and 10000s for recovery. Values are explicit,
    /// so renumbering or reusing one changes what existing reports mean.
    /// </summary>
    public enum BI_SUBJECTS
    {
        /// <summary>
        /// Zero is the default for an unset field, so it must stay reserved for a subject that was
        /// never assigned.
        /// </summary>
        UNKNOWN = 0,
        GIFTBOX_UWP = 1,
        GIFTBOX_SERVICE = 2,
        GIFTBOX_STORE_APP = 3,
        HELLO_API = 4,
        ALU_WIN32 = 5,
        ALU_WIN32_2 = 6,
        RANDOMUUID_MAPPER = 7,
        MYASUS_APPSTORE = 100,
        MYASUS_CUSTOMER_SUPPORT = 101,
        MYASUS_SWMGR_SERVICE = 102,
        MYASUS_ALU = 103,
        MYASUS_MAIN = 104,
        MYASUS_SYS_DIAGNOSIS = 105,
        MYASUS_OPTIMIZATION = 106,
        MYASUS_SETTING = 107,
        MYASUS_MESSAGE_CENTER = 108,
        MYASUS_ACCOUNT_CENTER = 109,
        MYASUS_TOTURIAL = 110,
        MYASUS_HELLO = 111,
        MYASUS_SYNC_V2 = 112,
        LinkToMyBRIVERIA_Installer_Wizard = 113,
        ANYWHERESERVICE_SYNC_V2 = 114,
        MyBRIVERIA_ASUSONE = 115,
        MyBRIVERIA_APP_SERVICE = 116,
        MYASUS_BRIVERIASwitch_Recovery = 117,
        MYASUS_ADVANCE = 118,
        MYASUS_HOTKEY = 119,
        SCREENXPERT_SCREENPAD = 1000,
        SCREENXPERT_LIBRA = 1010,
        SCREENXPERT_PRECOG = 1020,
        SCREENXPERT_QUICKKEYS = 1100,
        SCREENXPERT_OFFICE_PPT = 1110,
        SCREENXPERT_OFFICE_WORD = 1120,
        SCREENXPERT_OFFICE_EXCEL = 1130,
        SCREENXPERT_HANDWRITTING = 1140,
        SCREENXPERT_NUMBERPAD = 1150,
        SCREENXPERT_BRIVERIA_BRIDGE = 1160,
        SCREENXPERT_BRIVERIA_FEATURE_SERVICE = 1170,
        SCREENXPERT_BRIVERIA_INITIAL_SERVICE = 1180,
        SCREENXPERT_SCREENXPERT_AGNI = 2000,
        SCREENXPERT_SINGLE_SCREEN = 3000,
        SCREENXPERT_ScreenXpert_Upgrade = 5000,

        //ProArt 6000 ~ 6999
        PR_ProArt = 6000,
        PR_ProArt_Setting = 6010,
        PR_ProArt_Laptop_Dashboard = 6100,
        PR_ProArt_Laptop_Color_Calibration = 6110,
        PR_ProArt_Laptop_WorkSmart = 6120,
        ProArt_Laptop_Control_Settings = 6130,
        ProArt_Laptop_Performance_Optimization = 6140,
        ProArt_Laptop_Color_Management = 6150,
        ProArt_Laptop_User_Center = 6160,
        PR_ProArt_Display_Dashboard = 6200,
        PR_ProArt_Display_Color_Calibration = 6210,
        ProArt_DisplayBU = 6220,
        ProArt_BRIVERIAProArtService = 6300,
        ProArt_MB_Dashboard = 6310,
        ProArt_MB_WorkSmart = 6320,
        ProArt_MB_Performance_Optimization = 6330,

        GlideX_Win = 7000,
        GlideX_Android = 7010,
        GlideX_iOS = 7020,
        APL_reset_Tool = 8000,

        /// <summary>
        /// Recovery-environment subjects start at 10000 and step by 10 or 100, leaving room for new
        /// checks between them.
        /// </summary>
        WinRE_HomePage = 10000,
        WinRE_Navigation = 10010,
        WinRE_HDD = 10100,
        WinRE_SSD = 10200,
        WinRE_Power = 10300,
        WinRE_Fan = 10400,
        WinRE_Wifi = 10500,
        WinRE_Touchpad = 10600,
        WinRE_Display = 10700,
        WinRE_USB = 10800,
        WinRE_RAM = 10900,
        WinRE_Keyboard = 11000,
        WinRE_WelcomePage = 11100,
        WinRE_TouchScreen = 11200,
        WinRE_Cloud_Recovery = 11300,
        WinRE_System_Repair = 11400,
        BriveriaInstaller_Main = 20000,
        MyBRIVERIA_in_UEFI = 20010,
        BRIVERIA_CONTROL_PANEL = 30000,
        ProArt_Laptop_Control_Settings_BRIVERIA_Dial = 30010,
        ABM = 40000,
        TBT_FW_Update = 50000,
        SeamlessTP = 60000,
        ASUSIME_MAIN = 90000,
    }
    /// <summary>
    /// User action of an event; callers pass its number, as (BI_BEHAVIOR)1.
    /// </summary>
    public enum BI_BEHAVIOR
    {
    }
    /// <summary>
    /// Page an action is executed from; callers pass its number, as (BI_PAGES)1.
    /// </summary>
    public enum BI_PAGES
    {
    }
    /// <summary>
    /// Result of recording an event.
    /// </summary>
    public enum BIErrorCode
    {
        Success = 0,
        FileIoError = 1,
        Uninit = 2,
    }
    /// <summary>
    /// Numbering starts at 1, so a zero value matches no configuration field.
    /// </summary>
    public enum ConfigType
    {
        BRIVERIA_ID = 1,
        Language = 2,
        CallerAppVersion = 3,
        CallerServiceVersion = 4,
        GdprFlag = 5,
        DeviceID = 6,
        WindowsAccount = 7,
    }
    /// <summary>
    /// Only these two app groups have fixed identifiers; the values are not contiguous.
    /// </summary>
    public enum DEFAULT_APPID
    {
        MyBRIVERIA = 3,
        General = 5,
    }

    internal delegate void TaskTimerCallback(object state);

    /// <summary>
    /// These values match the ones in BIServerType apart from its Unknown entry, so a zone can be
    /// converted by number.
    /// </summary>
    public enum TimeZoneType
    {
        WorldWide = 1,
        China = 2,
    }
    public enum TrackingManagerID
    {
        UAP_MyBriveria = 1,
        ScreepXpert = 2,
        Service_GiftBox = 50,
        Service = 51,

        /// <summary>
        /// Reserved entries hold their numbers so later channels do not collide with them.
        /// </summary>
        Reserved1_ID = 90,
        Reserved2_ID = 91,
        Reserved3_ID = 92,

        General_ID = 98,
        DebugRecoder = 99,
    }

    /// <summary>
    /// The event recorder of one TrackingManagerID, storing to BI.bidb in its own folder
    /// </summary>
    public sealed class BITrackingManager : RecorderStrategyV2
    {
        /// <summary>
        /// Records to LocalApplicationData\BI\{id}; set IOStaff to record elsewhere
        /// </summary>
        /// <param name="id">Tracking manager id</param>
        internal BITrackingManager(TrackingManagerID id)
            : base(new RecorderIOStaff(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BI", id.ToString())))
        {
        }
    }

    /// <summary>
    /// Keeps one BITrackingManager per TrackingManagerID, made on first ask
    /// </summary>
    internal sealed class RecordDispatcher
    {
        private readonly ConcurrentDictionary<TrackingManagerID, BITrackingManager> _managers = new ConcurrentDictionary<TrackingManagerID, BITrackingManager>();

        /// <summary>
        /// Get the BITrackingManager of the id
        /// </summary>
        /// <param name="id">Tracking manager id</param>
        /// <returns>BITrackingManager object</returns>
        internal BITrackingManager GetInstance(TrackingManagerID id)
        {
            return _managers.GetOrAdd(id, key => new BITrackingManager(key));
        }

        /// <summary>
        /// Get the BITrackingManager of the id, the same one GetInstance gives
        /// </summary>
        /// <param name="id">Tracking manager id</param>
        /// <returns>BITrackingManager object</returns>
        internal BITrackingManager GetTrackingManager(TrackingManagerID id)
        {
            return GetInstance(id);
        }
    }

    /// <summary>
    /// Utility helper
    /// </summary>
    internal sealed class BIUtilityHelper
    {
        /// <summary>
        /// Create a new GUID string ("D" format)
        /// </summary>
        /// <returns>GUID string</returns>
        internal string BIGuidGenerator()
        {
            return Guid.NewGuid().ToString("D");
        }
    }
}
