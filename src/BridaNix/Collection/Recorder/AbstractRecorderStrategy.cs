using System.Threading.Tasks;
using BusinessIntelligenceCollection.Collection;

namespace BridaNix.Collection.Recorder
{
    /// <summary>
    /// BI event save-to-file strategy -- declaration
    /// </summary>
    public abstract class AbstractRecorderStrategy
    {
        /// <summary>
        /// main event recorder -- basic/extension
        /// </summary>
        /// <param name="subject">BI subject category</param>
        /// <param name="category">user-customized category</param>
        /// <param name="action">user action</param>
        /// <param name="page">page from which the above action is executed</param>
        /// <param name="appId">The specific feature component associated with the user's action</param>
        /// <param name="label">Extension field usage. The Ex-fields of specific business logic events</param>
        /// <param name="count">The repeated times of the same event</param>
        /// <returns>task</returns>
        public abstract Task<BIErrorCode> BISendEventExt(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, string appId, string label, uint count = 1);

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
        public abstract Task<BIErrorCode> BISendEventExtNoWait(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, string appId, string label, uint count = 1);

        /// <summary>
        /// Record event of BI (basic)
        /// </summary>
        /// <param name="subject">BI subject category</param>
        /// <param name="category">user-customized category</param>
        /// <param name="action">user action</param>
        /// <param name="page">page from which the above action is executed</param>
        /// <param name="count">The repeated times of the same event</param>
        /// <returns>task</returns>
        public abstract Task<BIErrorCode> BISendEvent(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, uint count = 1);

        /// <summary>
        /// BI event sender without wait.
        /// </summary>
        /// <param name="subject">BI subject category.</param>
        /// <param name="category">User-customized category.</param>
        /// <param name="action">User action.</param>
        /// <param name="page">Page from which the above action is executed.</param>
        /// <param name="count">The repeated times of the same event.</param>
        /// <returns>Error code</returns>
        public abstract Task<BIErrorCode> BISendEventNoWait(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, uint count = 1);

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractRecorderStrategy"/> class.
        /// </summary>
        /// <param name="ioStaff">EventRecorder IO staff instance</param>
        public AbstractRecorderStrategy(RecorderIOStaff ioStaff)
        {
            // Every strategy shares this staff object; its Location and IsConfig decide where
            // events go and whether they are written at all.
            this.IOStaff = ioStaff;
        }

        /// <summary>
        /// Gets or sets EventRecorder IO staff instance.
        /// </summary>
        public RecorderIOStaff IOStaff { get; set; }
    }
}
