using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Shares a calendar event with the users of one association type.
    /// Key: AssocTypeID, EventID. Natural key (LoadEntityByNature): AssocTypeID, EventID.
    /// </summary>
    [DataContract]
    public class EventCalendarShareCircle : EntityBase
    {
        [DataMember]
        public int AssocTypeID
        {
            get { return _AssocTypeID; }
            set
            {
                if (!ValueEquals(_AssocTypeID, value))
                {
                    _AssocTypeID = value;
                    MarkChanged();
                }
            }
        }
        private int _AssocTypeID;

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

        public EventCalendar EventCalendarRef { get; set; }
        public UserAssociationType UserAssociationTypeRef { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public EventCalendarShareCircle ShallowCopy(bool allData = false, bool preserveState = false)
        {
            EventCalendarShareCircle copy = new EventCalendarShareCircle();
            copy._AssocTypeID = _AssocTypeID;
            copy._EventID = _EventID;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(EventCalendarShareCircle newdata)
        {
            // Every field is part of the key or the natural key.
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
                "AssocTypeID = " + FormatValue(_AssocTypeID),
                "EventID = " + FormatValue(_EventID)
            });
        }
    }

    [DataContract]
    public class EventCalendarShareCircleSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class EventCalendarShareCirclePage
    {
        [DataMember]
        public List<EventCalendarShareCircle> Items { get; set; }

        [DataMember]
        public EventCalendarShareCircle LastItem { get; set; }
    }

    [DataContract]
    public class EventCalendarShareCirclePageBlock
    {
        [DataMember]
        public EventCalendarShareCirclePage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class EventCalendarShareCircleUpdateResult
    {
        [DataMember]
        public EventCalendarShareCircle UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of EventCalendarShareCircle records.
    /// </summary>
    [DataContract]
    public class EventCalendarShareCircleSetConstraints
    {
        [DataMember]
        public ForeignKeyData<int> AssocTypeIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> EventIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of AssocTypeIDWrap, EventIDWrap, in this order, so equal key
        /// values give equal keys on the client and the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(
                    AssocTypeIDWrap == null ? null : (object)AssocTypeIDWrap.KeyValue,
                    EventIDWrap == null ? null : (object)EventIDWrap.KeyValue);
            }
        }
    }

    [DataContract]
    public class EventCalendarShareCircleSetConstraintsColl
    {
        [DataMember]
        public EventCalendarShareCircleSetConstraints[] AvailableOnes { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public long AllCounts { get; set; }
    }
}
