using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Dapper;
using BusinessIntelligenceCollection;
using BusinessIntelligenceCollection.Collection;
using ProxyImpl = BusinessIntelligenceCollection.ProxyImpl;

namespace BridaNix.Collection.Recorder
{
    /// <summary>
    /// BI event save-to-file strategy V2 -- same as secretary service.
    /// </summary>
    public class RecorderStrategyV2 : AbstractRecorderStrategy
    {
        /// <summary>
        /// Project name.
        /// </summary>
        private const string _projectName = "BI";

        /// <summary>
        /// Connection prefix string.
        /// </summary>
        private const string _cnPrefix = "data source=";

        /// <summary>
        /// File name.
        /// </summary>
        private string _fileName = string.Empty;

        /// <summary>
        /// Safety maximum counts.
        /// </summary>
        private const int _maxSafetyCounts = 5000;

        /// <summary>
        /// Document extension name.
        /// </summary>
        private const string BIDB = ".bidb";
        #region Sql Script

        /// <summary>
        /// SELECT * FROM BIData
        /// WHERE Subject = @Subject
        /// AND Category = @Category
        /// AND AppId = @AppId
        /// AND Action = @Action
        /// AND Page = @Page
        /// AND Label = @Label
        /// </summary>
        private const string _selectSameBIDataScript = @"SELECT * FROM BIData WHERE 
Subject = @Subject 
AND Category = @Category 
AND AppId = @AppId 
AND Action = @Action 
AND Page = @Page 
AND Label = @Label";

        /// <summary>
        /// INSERT INTO BIData VALUES (
        /// @GUID,
        /// @ClientTime,
        /// @SN,
        /// @DeviceUUID,
        /// @Model,
        /// @ProductType,
        /// @CallerAppName,
        /// @ManufacturingDate,
        /// @Lang,
        /// @CallerAppVer,
        /// @CallerOSVer,
        /// @CallerServiceVer,
        /// @Subject,
        /// @Category,
        /// @AppId,
        /// @Action,
        /// @Page,
        /// @Label,
        /// @Count,
        /// @Reserved,
        /// @Hash)
        /// </summary>
        private const string _insertBIDataScript = @"INSERT INTO BIData VALUES (
@GUID,
@ClientTime,
@SN,
@DeviceUUID,
@Model,
@ProductType,
@CallerAppName,
@ManufacturingDate,
@Lang,
@CallerAppVer,
@CallerOSVer,
@CallerServiceVer,
@Subject,
@Category,
@AppId,
@Action,
@Page,
@Label,
@Count,
@Reserved,
@Hash)";

        /// <summary>
        /// CREATE TABLE IF NOT EXISTS BIData (
        /// GUID VARCHAR(70),
        /// ClientTime DATETIME,
        /// SN VARCHAR(65),
        /// DeviceUUID VARCHAR(70),
        /// Model VARCHAR(64),
        /// ProductType INTEGER,
        /// CallerAppName VARCHAR(40),
        /// ManufacturingDate DATETIME,
        /// Lang VARCHAR(20),
        /// CallerAppVer VARCHAR(30),
        /// CallerOSVer VARCHAR(30),
        /// CallerServiceVer VARCHAR(30),
        /// Subject INTEGER,
        /// Category VARCHAR(256),
        /// AppId INTEGER,
        /// Action INTEGER,
        /// Page INTEGER,
        /// Label VARCHAR(256),
        /// Count INTEGER,
        /// Reserved VARCHAR(256),
        /// Hash VARCHAR(800),
        /// CONSTRAINT BIData_PK PRIMARY KEY(GUID)
        /// )
        /// </summary>
        private const string _createBIDataScript = @"
CREATE TABLE IF NOT EXISTS BIData (
    GUID VARCHAR(70),
    ClientTime DATETIME,
    SN VARCHAR(65),
    DeviceUUID VARCHAR(70),
    Model VARCHAR(64),
    ProductType INTEGER,
    CallerAppName VARCHAR(40),
    ManufacturingDate DATETIME,
    Lang VARCHAR(20),
    CallerAppVer VARCHAR(30),
    CallerOSVer VARCHAR(30),
    CallerServiceVer VARCHAR(30),
    Subject INTEGER,
    Category VARCHAR(256),
    AppId INTEGER,
    Action INTEGER,
    Page INTEGER,
    Label VARCHAR(256),
    Count INTEGER,
    Reserved VARCHAR(256),
    Hash VARCHAR(800),
    CONSTRAINT BIData_PK PRIMARY KEY (GUID)
)";

        /// <summary>
        /// SELECT COUNT (GUID) FROM BIData
        /// </summary>
        private const string _selectBIDataCountScript = "SELECT COUNT(GUID) FROM BIData";

        /// <summary>
        /// DELETE FROM BIData WHERE GUID IN 
        /// (
        /// SELECT GUID FROM BIData ORDER BY ClientTime LIMIT @Count
        /// )
        /// </summary>
        private const string _deleteBIDataByTimeWithLimitScript = @"DELETE FROM BIData WHERE GUID IN 
(SELECT GUID FROM BIData ORDER BY ClientTime LIMIT @Count
)";
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="RecorderStrategyV2"/> class.
        /// </summary>
        /// <param name="ioStaff">EventRecorder IO staff instance</param>
        public RecorderStrategyV2(RecorderIOStaff ioStaff)
            : base(ioStaff)
        {
        }

        /// <summary>
        /// Record basic event from BRIVERIA business to file for logging, send event to BRIVERIA backend in the future.
        /// </summary>
        /// <param name="subject">BI subject category.</param>
        /// <param name="category">User-customized category.</param>
        /// <param name="action">User action.</param>
        /// <param name="page">Page from which the above action is executed.</param>
        /// <param name="count">The repeated times of the same event.</param>
        /// <returns>task.</returns>
        public override async Task<BIErrorCode> BISendEvent(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, uint count = 1)
        {
            if (count == 0)
            {
                count = 1; // No processing to note-mark 0, Ensure the number is at least 1. Because 0 means NaN in PP data model, not as an Int.
            }

            BIEventData data = BIEventDataBuilder.EventBuilder(ProxyImpl.IUserConfiguration.Context, subject, category, action, page, string.Format("{0:D}", DEFAULT_APPID.General), string.Empty, count);
            return await WriteEventItemSqliteAsync(data);
        }

        /// <summary>
        ///  Record basic event from BRIVERIA business to file for logging, send event to BRIVERIA backend in the future.
        /// </summary>
        /// <param name="subject">BI subject category.</param>
        /// <param name="category">User-customized category.</param>
        /// <param name="action">User action.</param>
        /// <param name="page">Page from which the above action is executed.</param>
        /// <param name="appId">The specific feature component associated with the user's action.</param>
        /// <param name="label">Extension field usage. The Ex-fields of specific business logic events.</param>
        /// <param name="count">The repeated times of the same event.</param>
        /// <returns>task.</returns>
        public override async Task<BIErrorCode> BISendEventExt(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, string appId, string label, uint count = 1)
        {
            if (count == 0)
            {
                count = 1; // No processing to note-mark 0, Ensure the number is at least 1. Because 0 means NaN in PP data model, not as an Int.
            }

            BIEventData data = BIEventDataBuilder.EventBuilder(ProxyImpl.IUserConfiguration.Context, subject, category, action, page, appId, label, count);
            return await WriteEventItemSqliteAsync(data);
        }

        /// <summary>
        /// Record basic event from BRIVERIA business to file for logging, send event to BRIVERIA backend in the future.
        /// </summary>
        /// <param name="subject">BI subject category.</param>
        /// <param name="category">User-customized category.</param>
        /// <param name="action">User action.</param>
        /// <param name="page">Page from which the above action is executed.</param>
        /// <param name="appId">The specific feature component associated with the user's action.</param>
        /// <param name="label">Extension field usage. The Ex-fields of specific business logic events.</param>
        /// <param name="count">The repeated times of the same event.</param>
        /// <returns>task.</returns>
        public override async Task<BIErrorCode> BISendEventExtNoWait(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, string appId, string label, uint count = 1)
        {
            if (count == 0)
            {
                count = 1; // No processing to note-mark 0, Ensure the number is at least 1. Because 0 means NaN in PP data model, not as an Int.
            }

            BIEventData data = BIEventDataBuilder.EventBuilder(ProxyImpl.IUserConfiguration.Context, subject, category, action, page, appId, label, count);
            return await WriteEventItemSqliteAsync(data);
        }

        /// <summary>
        /// Record basic event from BRIVERIA business to file for logging, send event to BRIVERIA backend in the future.
        /// </summary>
        /// <param name="subject">BI subject category.</param>
        /// <param name="category">User-customized category.</param>
        /// <param name="action">User action.</param>
        /// <param name="page">Page from which the above action is executed.</param>
        /// <param name="count">The repeated times of the same event.</param>
        /// <returns>task.</returns>
        public override async Task<BIErrorCode> BISendEventNoWait(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, uint count = 1)
        {
            if (count == 0)
            {
                count = 1; // No processing to note-mark 0. Ensure the number is at least 1. Because 0 means NaN in PP data model, not as an Int.
            }

            BIEventData data = BIEventDataBuilder.EventBuilder(ProxyImpl.IUserConfiguration.Context, subject, category, action, page, string.Format("{0:D}", DEFAULT_APPID.General), string.Empty, count);
            return await WriteEventItemSqliteAsync(data);
        }

        /// <summary>
        /// Write event item to sqlite bi data.
        /// </summary>
        /// <param name="data">BI event task data.</param>
        /// <returns>Success or error code of exception.</returns>
        private async Task<BIErrorCode> WriteEventItemSqliteAsync(BIEventData data)
        {
            BIErrorCode error = BIErrorCode.Success;
            // All events share one database file, BI.bidb, in the staff location.
            _fileName = IOStaff.Location + "\\" + _projectName + BIDB;
            try
            {
                using (SqliteConnection connection = new SqliteConnection(_cnPrefix + _fileName))
                {
                    // A null event from a failed builder returns Success with nothing written.
                    if (data == null)
                    {
                        return error;
                    }

                    // The native SQLite provider is set before Open, so opening does not depend on
                    // an earlier global setup.
                    SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
                    connection.Open();
                    // The table is created on every write, so a deleted database file is rebuilt
                    // without separate setup.
                    connection.Execute(_createBIDataScript);

                    // Delete oldest data over the safety amount
                    DeleteEventDataOverAmount(connection);

                    // Combine same data strategy : In some condition, we should combine the same data and renew times
                    List<BIEventData> events = connection.Query<BIEventData>(
                        _selectSameBIDataScript,
                        new
                        {
                            Subject = data.Subject,
                            Category = data.Category,
                            AppId = data.AppId,
                            Action = data.Action,
                            Page = data.Page,
                            Label = data.Label,
                        }).OrderByDescending(b => b.ClientTime).ToList();
                    // The newest matching row is the only merge candidate; older matches are left
                    // as they are.
                    if (events.Count() > 0)
                    {
                        BIEventData latestEvent = events[0];
                        TimeSpan combinePeriod = TimeSpan.FromMinutes(10);  // Timespan accuracy -- Minutes
                        // Repeats closer than ten minutes add their counts into that row, e.g. 3
                        // then 2 within five minutes become one row with Count 5.
                        if (data.ClientTime - latestEvent.ClientTime < combinePeriod)
                        {
                            // combine
                            connection.Execute("UPDATE BIData SET Count = @Count WHERE GUID = @GUID",
                                new
                                {
                                    Count = latestEvent.Count + data.Count,
                                    GUID = latestEvent.GUID,
                                });
                            // A merged event keeps the first row's GUID, time and Hash; the new
                            // event's values are dropped.
                            return error;
                        }
                    }

                    // Create or append new data
                    connection.Execute(_insertBIDataScript, data);
                }
            }
            catch (Exception)
            {
                error = BIErrorCode.FileIoError;
            }

            return error;
        }

        /// <summary>
        /// Delete event data over amount.
        /// </summary>
        /// <param name="connection">SqliteConnection.</param>
        private void DeleteEventDataOverAmount(SqliteConnection connection)
        {
            try
            {
                // The cap is 5000 rows; past it 500 extra are removed so trimming does not run on
                // every write.
                int count = connection.Query<int>(_selectBIDataCountScript).First();
                if (count > _maxSafetyCounts)
                {
                    // E.g. 5001 rows gives 5001 - 5000 + 500 = 501 oldest rows deleted, leaving
                    // 4500.
                    int delCount = count - _maxSafetyCounts + 500;
                    // This guard keeps the delete limit positive and no larger than the row count.
                    if (delCount <= 0 || delCount > count)
                    {
                        return;
                    }

                    connection.Execute(_deleteBIDataByTimeWithLimitScript, new { Count = delCount });
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
