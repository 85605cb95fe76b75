using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Schedules a member notification for a calendar event.
    /// Key: EventID, NotificationID. Natural key (LoadEntityByNature): EventID, NotificationID.
    /// </summary>
    [DataContract]
    public class NotificationTaskSchedule : EntityBase
    {
        [DataMember]
        public string EventID
        {
            get { return _EventID; }
            set
            {
                if (!ValueEquals(_EventID, value))
                {
                    _EventID = value;
                    MarkChanged();
                }
            }
        }
        private string _EventID;

        [DataMember]
        public string NotificationID
        {
            get { return _NotificationID; }
            set
            {
                if (!ValueEquals(_NotificationID, value))
                {
                    _NotificationID = value;
                    MarkChanged();
                }
            }
        }
        private string _NotificationID;

        [DataMember]
        public string AssignerID
        {
            get { return _AssignerID; }
            set
            {
                if (!ValueEquals(_AssignerID, value))
                {
                    _AssignerID = value;
                    MarkChanged();
                }
            }
        }
        private string _AssignerID;

        public EventCalendar EventCalendarRef { get; set; }
        public MemberNotification MemberNotificationRef { get; set; }
        public User UserRef { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public NotificationTaskSchedule ShallowCopy(bool allData = false, bool preserveState = false)
        {
            NotificationTaskSchedule copy = new NotificationTaskSchedule();
            copy._EventID = _EventID;
            copy._NotificationID = _NotificationID;
            copy._AssignerID = _AssignerID;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(NotificationTaskSchedule newdata)
        {
            AssignerID = newdata.AssignerID;
        }

        /// <summary>
        /// Brings DateTime values to UTC.
        /// </summary>
        public void NormalizeValues()
        {
            // No DateTime fields.
        }

        public override string ToString()
        {
            return string.Join("\n", new string[]
            {
                "EventID = " + FormatValue(_EventID),
                "NotificationID = " + FormatValue(_NotificationID),
                "AssignerID = " + FormatValue(_AssignerID)
            });
        }
    }

    [DataContract]
    public class NotificationTaskScheduleSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class NotificationTaskSchedulePage
    {
        [DataMember]
        public List<NotificationTaskSchedule> Items { get; set; }

        [DataMember]
        public NotificationTaskSchedule LastItem { get; set; }
    }

    [DataContract]
    public class NotificationTaskSchedulePageBlock
    {
        [DataMember]
        public NotificationTaskSchedulePage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class NotificationTaskScheduleUpdateResult
    {
        [DataMember]
        public NotificationTaskSchedule UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of NotificationTaskSchedule records.
    /// </summary>
    [DataContract]
    public class NotificationTaskScheduleSetConstraints
    {
        [DataMember]
        public ForeignKeyData<string> AssignerIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> EventIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> NotificationIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of AssignerIDWrap, EventIDWrap, NotificationIDWrap, in this order,
        /// so equal key values give equal keys on the client and the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(
                    AssignerIDWrap == null ? null : (object)AssignerIDWrap.KeyValue,
                    EventIDWrap == null ? null : (object)EventIDWrap.KeyValue,
                    NotificationIDWrap == null ? null : (object)NotificationIDWrap.KeyValue);
            }
        }
    }

    [DataContract]
    public class NotificationTaskScheduleSetConstraintsColl
    {
        [DataMember]
        public NotificationTaskScheduleSetConstraints[] AvailableOnes { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public long AllCounts { get; set; }
    }
}
