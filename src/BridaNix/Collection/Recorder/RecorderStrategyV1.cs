using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using BusinessIntelligenceCollection;
using BusinessIntelligenceCollection.Collection;
using ProxyImpl = BusinessIntelligenceCollection.ProxyImpl;

// For BI V1 support
namespace BridaNix.Collection.Recorder
{
    /// <summary>
    /// BI event save-to-file strategy V1 -- non supporting any versions of atk backend service, keep between 1.0.18 ~ 1.0.21
    /// </summary>
    public class RecorderStrategyV1 : AbstractRecorderStrategy
    {
        /// <summary>
        /// The two extensions mark file state: .rcd is a file still being written, .abi is a
        /// finished file for the uploader.
        /// </summary>
        private const string _className = nameof(RecorderStrategyV1);
        private const string RCD = ".rcd";
        private const string ABI = ".abi";

        /// <summary>
        /// Event writing thread indicator
        /// </summary>
        private bool _isEventWriterStarted;

        #region event writer parameter
        /// <summary>
        /// Delay writer time (ms)
        /// </summary>
        private const int _delayWriterTimeMS = 300;

        /// <summary>
        /// Writer alive time (ms)
        /// </summary>
        private const int _writerAliveTimeMS = 10000;

        /// <summary>
        /// Writer store interval time (ms)
        /// </summary>
        private const int _writerStoreIntervalTimeMS = 1000;

        /// <summary>
        /// Output event queue
        /// </summary>
        private Queue _outputEventQueue;

        /// <summary>
        /// A queued, already encrypted event line; filename is carried along but the writer always
        /// uses its own file.
        /// </summary>
        private class EventStringToFileItem
        {
            public string filename;
            public string eventstring;

            public EventStringToFileItem()
            {
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="RecorderStrategyV1"/> class.
        /// </summary>
        /// <param name="ioStaff">EventRecorder IO staff instance</param>
        public RecorderStrategyV1(RecorderIOStaff ioStaff)
            : base(ioStaff)
        {
            this._outputEventQueue = new Queue();
        }

        /// <summary>
        /// Record event from BRIVERIA business to file(extension) for logging, send event to BRIVERIA backend in the future
        /// </summary>
        /// <param name="subject">BI subject category</param>
        /// <param name="category">user-customized category</param>
        /// <param name="action">user action</param>
        /// <param name="page">page from which the above action is executed</param>
        /// <param name="appId">The specific feature component associated with the user's action</param>
        /// <param name="label">Extension field usage. The Ex-fields of specific business logic events</param>
        /// <param name="count">The repeated times of the same event</param>
        /// <returns>error code</returns>
        public override Task<BIErrorCode> BISendEventExt(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, string appId, string label, uint count = 1)
        {
            // The work runs on the thread pool, so the caller only awaits queueing, not the file
            // write done later by EventWriter.
            var task = Task.Run(async () =>
            {
                if (count == 0)
                {
                    // count is uint, so zero is the only value below one; it is raised to 1 before
                    // the contract is built.
                    count = 1;  // No processing to note-mark 0, Ensure the number is at least 1. Because 0 means NaN in PP data model, not as an Int.
                }

                string param = HitDataContract.Builder(subject, category, action, page, appId, label, count);

                return await EventItemImmediatelyWriteToTemporaryRCD(param, string.Empty);
            });

            return task;
        }

        /// <summary>
        /// BI event sender without wait.
        /// </summary>
        /// <param name="subject">BI subject category.</param>
        /// <param name="category">User customized category.</param>
        /// <param name="action">User action.</param>
        /// <param name="page">Page from which the above action is executed.</param>
        /// <param name="appId">The specific feature component associated with the user's action.</param>
        /// <param name="label">Extension field usage. The Ex-fields of specific business logic events.</param>
        /// <param name="count">The repeated times of the same event.</param>
        /// <returns>Error code</returns>
        public override Task<BIErrorCode> BISendEventExtNoWait(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, string appId, string label, uint count = 1)
        {
            var task = Task.Run(async () =>
            {
                if (count == 0)
                {
                    count = 1;  // No processing to note-mark 0, Ensure the number is at least 1. Because 0 means NaN in PP data model, not as an Int.
                }

                string param = HitDataContract.Builder(subject, category, action, page, appId, label, count);

                // The NoWait path writes one whole .abi file per event instead of joining the
                // shared writer queue.
                return await EventItemImmediatelyWriteToNewAbi(param, string.Empty);
            });

            return task;
        }

        /// <summary>
        /// Record event from BRIVERIA business to file(basic) for logging, send event to BRIVERIA backend in the future
        /// </summary>
        /// <param name="subject">BI subject category</param>
        /// <param name="category">User-customized category</param>
        /// <param name="action">User action</param>
        /// <param name="page">Page from which the above action is executed</param>
        /// <param name="count">The repeated times of the same event</param>
        /// <returns>error code</returns>
        public override Task<BIErrorCode> BISendEvent(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, uint count = 1)
        {
            var task = Task.Run(async () =>
            {
                if (count == 0)
                {
                    count = 1;  // No processing to note-mark 0, Ensure the number is at least 1. Because 0 means NaN in PP data model, not as an Int.
                }

                // The basic overloads fix appId to the General value, formatted as its number so
                // it parses back to an int.
                string param = HitDataContract.Builder(subject, category, action, page, string.Format("{0:D}", DEFAULT_APPID.General), string.Empty, count);

                return await EventItemImmediatelyWriteToTemporaryRCD(param, string.Empty);
            });

            return task;
        }

        /// <summary>
        /// BI event sender without wait.
        /// </summary>
        /// <param name="subject">BI subject category.</param>
        /// <param name="category">User-customized category.</param>
        /// <param name="action">User action.</param>
        /// <param name="page">Page from which the above action is executed.</param>
        /// <param name="count">The repeated times of the same event.</param>
        /// <returns>Error code</returns>
        public override Task<BIErrorCode> BISendEventNoWait(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, uint count = 1)
        {
            var task = Task.Run(async () =>
            {
                if (count == 0)
                {
                    count = 1;  // No processing to note-mark 0. Ensure the number is at least 1.  Because 0 means NaN in PP data model, not as an Int.
                }

                string param = HitDataContract.Builder(subject, category, action, page, string.Format("{0:D}", DEFAULT_APPID.General), string.Empty, count);

                return await EventItemImmediatelyWriteToNewAbi(param, string.Empty);
            });

            return task;
        }

        #region delay write
        /// <summary>
        /// Write event item to (new) hit file without delay (.abi).
        /// Same as <see cref="EventItemImmediatelyWriteToNewAbi"/>, Asynchronous function.
        /// </summary>
        /// <param name="param">Parameters to builder data contract</param>
        /// <returns>Task</returns>
        private async Task<BIErrorCode> WriteEventItemToNewAbiAsync(string param)
        {
            return await Task.Run(async () =>
            {
                BIErrorCode error = BIErrorCode.Success;

                // Distinguishable file name
                Random rnd = new Random(Guid.NewGuid().GetHashCode());
                // Ticks plus a random suffix from 0 to 9998 keeps names distinct when two events
                // land in the same tick; a clash is unlikely but not ruled out.
                string fileName = $"{DateTime.UtcNow.Ticks}_{rnd.Next(0, 9999)}{RCD}";

                try
                {
                    // The file is written as .rcd first and renamed to .abi only once complete, so
                    // the uploader never picks up a half-written file.
                    string fileFullPath = string.Format("{0}\\{1}", this.IOStaff.Location, fileName);
                    using (FileStream fs = new FileStream(fileFullPath, FileMode.Append))
                    {
                        // Empty input returns Success but leaves an empty .rcd on disk, because
                        // the stream was opened before this check.
                        if (string.IsNullOrEmpty(param))
                        {
                            return error;
                        }

                        // The key comes from the device ID, so every file and line can only be
                        // read back with the same device context.
                        AesDesktopEncryptDecrypt aesEd = new AesDesktopEncryptDecrypt(ProxyImpl.IUserConfiguration.Context.DeviceID);

                        fs.Seek(0L, SeekOrigin.End);  // Must set cursor to the end, if re-write (Append) to the .rcd.
                        // Each file starts with an encrypted configuration header followed by the
                        // encrypted event, the same layout EventWriter produces.
                        string configstring = HitDataContract.Builder(ProxyImpl.IUserConfiguration.Context.ConfigurationInfo);
                        string ecs = aesEd.Encrypt(configstring);
                        fs.Write(Encoding.UTF8.GetBytes(ecs), 0, Encoding.UTF8.GetBytes(ecs).Length);

                        string ecp = aesEd.Encrypt(param);
                        fs.Write(Encoding.UTF8.GetBytes(ecp), 0, Encoding.UTF8.GetBytes(ecp).Length);

                        fs.Flush();
                        // The stream must be closed before File.Move, because the open handle
                        // would block the rename.
                        fs.Close();

                        // Because .rcd & .abi are not same format, Need change
                        File.Move(fileFullPath, fileFullPath.Replace(RCD, ABI));
                        // Permissions are set on the renamed .abi path, which is the file the
                        // uploader will later move or overwrite.
                        this.SetFilePermissionWithUserFullControl(fileFullPath.Replace(RCD, ABI));
                    }
                }
                catch (Exception)
                {
                    // Any failure, including in encryption or rename, is reported only as
                    // FileIoError.
                    error = BIErrorCode.FileIoError;
                }

                return error;
            });
        }

        /// <summary>
        /// Write event item to a new hit file without delay (.abi).
        /// </summary>
        /// <param name="eventitem">parameters to builder data contract</param>
        /// <param name="fileName">fileName</param>
        /// <returns></returns>
        private async Task<BIErrorCode> EventItemImmediatelyWriteToNewAbi(string eventitem, string fileName)
        {
            // Until the staff is configured nothing is written and Uninit is returned.
            if (this.IOStaff.IsConfig)
            {
                return await WriteEventItemToNewAbiAsync(eventitem);
            }

            return BIErrorCode.Uninit;
        }

        /// <summary>
        /// Recorder strategy v1 writeEvent thread.
        /// Write to temporary .rcd 
        /// </summary>
        /// <param name="state">state</param>
        private async void EventWriter(object state)
        {
            // This async void method is started from inside a lock, so the caller never waits and
            // any exception escaping here would not be observed; everything is caught inside.
            await Task.Run(async () =>
            {
                bool resetWriterDone = false;

                Random rnd = new Random(Guid.NewGuid().GetHashCode());

                // Distinguishable file name
                string fileName = $"{this.IOStaff.Location}\\{DateTime.UtcNow.Ticks}_{rnd.Next(0, 9999)}{RCD}";

                try
                {
                    AesDesktopEncryptDecrypt aesEd = new AesDesktopEncryptDecrypt(ProxyImpl.IUserConfiguration.Context.DeviceID);

                    // Encrypt context header (configuration)
                    string configstring = HitDataContract.Builder(ProxyImpl.IUserConfiguration.Context.ConfigurationInfo);
                    string ecs = aesEd.Encrypt(configstring);

                    // The writer lives about ten seconds: it drains the queue every 1000 ms until
                    // waitingtime reaches 10000, that is ten passes, then renames the file.
                    int waitingtime = 0;
                    using (FileStream efs = new FileStream(fileName, FileMode.Append))
                    {
                        // Write Context string first
                        efs.Write(Encoding.UTF8.GetBytes(ecs), 0, Encoding.UTF8.GetBytes(ecs).Length);
                        while (waitingtime < _writerAliveTimeMS)
                        {
                            // The first pass runs at once, so events queued just before start are
                            // written without delay.
                            if (waitingtime > 0)
                            {
                                await Task.Delay(_writerStoreIntervalTimeMS);
                            }

                            waitingtime += _writerStoreIntervalTimeMS;

                            object[] eventItems = null;

                            lock (this._outputEventQueue)
                            {
                                eventItems = this._outputEventQueue.ToArray();
                                this._outputEventQueue.Clear();

                                // The started flag is cleared inside the same lock as the last
                                // drain, so an enqueue after this point starts a new writer
                                // instead of being left in the queue.
                                if (waitingtime >= _writerAliveTimeMS)
                                {
                                    this._isEventWriterStarted = false;
                                    // resetWriterDone stops the code after the loop from clearing
                                    // the flag a second time, which could wrongly mark a newer
                                    // writer as stopped.
                                    resetWriterDone = true;
                                }
                            }

                            // Items are written outside the lock so producers are not blocked by
                            // disk writes.
                            if (eventItems.Count() > 0)
                            {
                                for (int i = 0; i < eventItems.Count(); i++)
                                {
                                    var item = eventItems[i] as EventStringToFileItem;
                                    if (!string.IsNullOrEmpty(item.eventstring))
                                    {
                                        efs.Seek(0L, SeekOrigin.End);  // Must set cursor to the end, if re-write (Append) to the .rcd.
                                        await efs.WriteAsync(Encoding.UTF8.GetBytes(item.eventstring), 0, Encoding.UTF8.GetBytes(item.eventstring).Length);
                                    }
                                }

                                efs.Flush();
                            }
                        }
                    }

                    // Because .rcd & .abi are not same format, Need change
                    File.Move(fileName, fileName.Replace(RCD, ABI));
                }
                catch (Exception)
                {
                }

                // If an exception ended the loop early the flag is still set, so it is cleared
                // here to let the next event start a writer.
                if (!resetWriterDone)
                {
                    this._isEventWriterStarted = false;
                }

                return;
            });
        }

        /// <summary>
        /// Send event item to writer queue without delay (When channel is opened, it's a queue), asynced
        /// </summary>
        /// <param name="param">parameters to builder data contract</param>
        /// <param name="fileName">fileName</param>
        /// <returns></returns>
        private async Task<BIErrorCode> SendEventItemToWriterQueueAsync(string param, string fileName)
        {
            // Events are encrypted before queuing, so the writer only appends finished lines after
            // the file header.
            AesDesktopEncryptDecrypt aesEd = new AesDesktopEncryptDecrypt(ProxyImpl.IUserConfiguration.Context.DeviceID);
            string epstr = aesEd.Encrypt(param);

            EventStringToFileItem eventStringToFileItem = new EventStringToFileItem()
            {
                filename = fileName,
                eventstring = epstr,
            };

            lock (this._outputEventQueue)
            {
                this._outputEventQueue.Enqueue(eventStringToFileItem);
                // Checking and setting the flag under the queue lock ensures only one writer runs
                // at a time.
                if (!this._isEventWriterStarted)
                {
                    this._isEventWriterStarted = true;

                    // Do not wait in task. We should start a thread for flush file tasks.
                    this.EventWriter(null);
                }
            }

            // Success means only that the event was queued; write errors in EventWriter are never
            // reported back.
            return BIErrorCode.Success;
        }

        /// <summary>
        /// Immediately write event item to temporary .rcd file without delay (event from MainHandler)
        /// </summary>
        /// <param name="eventitem">parameters to builder data contract</param>
        /// <param name="fileName">fileName</param>
        /// <returns>task</returns>
        private async Task<BIErrorCode> EventItemImmediatelyWriteToTemporaryRCD(string eventitem, string fileName)
        {
            if (this.IOStaff.IsConfig)
            {
                return await SendEventItemToWriterQueueAsync(eventitem, string.Empty);
            }

            return BIErrorCode.Uninit;
        }

        /// <summary>
        /// Set file permission with user full control.
        /// </summary>
        /// <param name="fullPath">File fullpath.</param>
        /// <remarks>
        /// When creating a new file at specific dir, if the dir is created by current process, 
        /// We should modify the security attributes of newborn file, making it can be moved or overwrite by other thread or process in future. 
        /// Use when creating new .abi file for uploader collecting.
        /// </remarks>
        private void SetFilePermissionWithUserFullControl(string fullPath)  // new file
        {
            try
            {
                // The file path is opened as a DirectoryInfo so the Users full-control rule can be
                // added to it; any failure is ignored.
                DirectoryInfo dirInfo = new DirectoryInfo(fullPath);
                DirectorySecurity dirSecurity = dirInfo.GetAccessControl();
                dirSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                dirInfo.SetAccessControl(dirSecurity);
            }
            catch (Exception)
            {
            }
        }
        #endregion delay write
    }
}
