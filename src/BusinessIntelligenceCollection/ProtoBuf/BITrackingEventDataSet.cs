using System;
using ProtoBuf;

namespace BusinessIntelligenceCollection.ProtoBuf
{
    /// <summary>
    /// Tracking event data set
    /// </summary>
    [ProtoContract]
    public class BITrackingEventDataSet
    {
        #region == and != operate Function
        /// <summary>
        /// OP '=='
        /// </summary>
        /// <param name="x">data set</param>
        /// <param name="y">data set</param>
        /// <returns></returns>
        public static bool operator ==(BITrackingEventDataSet x, BITrackingEventDataSet y)
        {
            bool isSame = false;
            if ((object)x == null)
                return ((object)y == null);
            if ((object)y == null)
                return isSame;
            // Equality covers subject, category, app id, action, label and page; count, format
            // version, GUID, client time and Reserved are ignored, so two events differing only in
            // count or time compare equal.
            if (x.EventSubject == y.EventSubject && x.EventCategory == y.EventCategory &&
                x.EventAppID == y.EventAppID && x.EventAction == y.EventAction &&
                x.EventLabel == y.EventLabel && x.EventPage == y.EventPage)
            {
                isSame = true;
            }
            return isSame;
        }
        /// <summary>
        /// OP '!='
        /// </summary>
        /// <param name="x">data set</param>
        /// <param name="y">data set</param>
        /// <returns></returns>
        public static bool operator !=(BITrackingEventDataSet x, BITrackingEventDataSet y)
        {
            bool isSame = false;
            if ((object)x == null)
                return ((object)y != null);
            if ((object)y == null)
                return true;
            // The exact negation of operator ==, with the same six fields.
            if (x.EventSubject != y.EventSubject || x.EventCategory != y.EventCategory ||
               x.EventAppID != y.EventAppID || x.EventAction != y.EventAction ||
               x.EventLabel != y.EventLabel || x.EventPage != y.EventPage)
            {
                isSame = true;
            }
            return isSame;
        }
        /// <summary>
        /// OP 'Equals'
        /// </summary>
        /// <param name="obj">data set</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            bool isSame = false;
            if (obj == null)
                return isSame;
            BITrackingEventDataSet x = obj as BITrackingEventDataSet;
            if ((object)x == null)
                return isSame;
            if (EventSubject == x.EventSubject && EventCategory == x.EventCategory &&
               EventAppID == x.EventAppID && EventAction == x.EventAction &&
               EventLabel == x.EventLabel && EventPage == x.EventPage)
            {
                isSame = true;
            }
            return isSame;
        }
        /// <summary>
        /// OP 'HashCode'
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            int hash = 0;
            // GetFields returns public fields only, and every member here is a property, so the
            // loop does not run and the hash is 0 for every instance; this is consistent with
            // Equals, since equal objects hash alike.
            foreach (var field in typeof(BITrackingEventDataSet).GetFields())
            {
                hash ^= field.GetHashCode();
            }
            return hash;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Event subject
        /// </summary>
        [ProtoMember(1)]
        public int EventSubject { get; set; }
        /// <summary>
        /// Event category
        /// </summary>
        [ProtoMember(2)]
        public string EventCategory { get; set; }
        /// <summary>
        /// Event application id
        /// </summary>
        [ProtoMember(3)]
        public int EventAppID { get; set; }
        /// <summary>
        /// Event action
        /// </summary>
        [ProtoMember(4)]
        public int EventAction { get; set; }
        /// <summary>
        /// Event page
        /// </summary>
        [ProtoMember(5)]
        public int EventPage { get; set; }
        /// <summary>
        /// Event count
        /// </summary>
        [ProtoMember(6)]
        public int EventCount { get; set; }
        /// <summary>
        /// Event label
        /// </summary>
        [ProtoMember(7)]
        public string EventLabel { get; set; }

        /// <summary>
        /// Information format version information
        /// </summary>
        [ProtoMember(8)]
        public int myFormatVer { get; set; }

        /// <summary>
        /// uuid information
        /// </summary>
        [ProtoMember(9)]
        public string GUID { get; set; }

        /// <summary>
        /// User event time
        /// </summary>
        [ProtoMember(10)]
        public DateTime EventClientTime { get; set; }

        /// <summary>
        /// Reserved for future use
        /// </summary>
        [ProtoMember(11)]
        public string Reserved { get; set; }
        #endregion

        public BITrackingEventDataSet()
        {
            // Format version 3 is stamped on each new record; deserialization overwrites it with
            // the stored value when present.
            myFormatVer = 3;    
            GUID = string.Empty;
            // Placeholder client time, kept distinct from default(DateTime).
            EventClientTime = new DateTime(1900, 01, 01);
            Reserved = string.Empty;
        }
    }
}
