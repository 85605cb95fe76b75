using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// A calendar event.
    /// Key: ID. Natural key (LoadEntityByNature): ID.
    /// Delay-loaded: Description.
    /// </summary>
    [DataContract]
    public class EventCalendar : EntityBase
    {
        /// <summary>
        /// A new record holds all its values, so its delay-loaded fields count as loaded.
        /// </summary>
        public EventCalendar()
        {
            IsDescriptionLoaded = true;
        }

        [DataMember]
        public string ID
        {
            get { return _ID; }
            set
            {
                if (!ValueEquals(_ID, value))
                {
                    _ID = value;
                    MarkChanged();
                }
            }
        }
        private string _ID;

        [DataMember]
        public string ApplicationID
        {
            get { return _ApplicationID; }
            set
            {
                if (!ValueEquals(_ApplicationID, value))
                {
                    _ApplicationID = value;
                    MarkChanged();
                }
            }
        }
        private string _ApplicationID;

        [DataMember]
        public int? EventTypeID
        {
            get { return _EventTypeID; }
            set
            {
                if (!ValueEquals(_EventTypeID, value))
                {
                    _EventTypeID = value;
                    MarkChanged();
                }
            }
        }
        private int? _EventTypeID;

        [DataMember]
        public string GroupID
        {
            get { return _GroupID; }
            set
            {
                if (!ValueEquals(_GroupID, value))
                {
                    _GroupID = value;
                    MarkChanged();
                }
            }
        }
        private string _GroupID;

        [DataMember]
        public string UserID
        {
            get { return _UserID; }
            set
            {
                if (!ValueEquals(_UserID, value))
                {
                    _UserID = value;
                    MarkChanged();
                }
            }
        }
        private string _UserID;

        [DataMember]
        public string CreatedUserID
        {
            get { return _CreatedUserID; }
            set
            {
                if (!ValueEquals(_CreatedUserID, value))
                {
                    _CreatedUserID = value;
                    MarkChanged();
                }
            }
        }
        private string _CreatedUserID;

        [DataMember]
        public string Description
        {
            get { return _Description; }
            set
            {
                if (!ValueEquals(_Description, value))
                {
                    _Description = value;
                    // Filling in a field that was not loaded is not a change.
                    if (IsDescriptionLoaded)
                        MarkChanged();
                }
            }
        }
        private string _Description;

        [DataMember]
        public bool IsDescriptionLoaded { get; set; }

        public Application_ Application_Ref { get; set; }
        public EventType EventTypeRef { get; set; }
        public UserGroup UserGroupRef { get; set; }
        public User User_UserID { get; set; }
        public User User_CreatedUserID { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public EventCalendar ShallowCopy(bool allData = false, bool preserveState = false)
        {
            EventCalendar copy = new EventCalendar();
            copy._ID = _ID;
            copy._ApplicationID = _ApplicationID;
            copy._EventTypeID = _EventTypeID;
            copy._GroupID = _GroupID;
            copy._UserID = _UserID;
            copy._CreatedUserID = _CreatedUserID;
            copy._Description = _Description;
            copy.IsDescriptionLoaded = IsDescriptionLoaded;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(EventCalendar newdata)
        {
            ApplicationID = newdata.ApplicationID;
            EventTypeID = newdata.EventTypeID;
            GroupID = newdata.GroupID;
            UserID = newdata.UserID;
            CreatedUserID = newdata.CreatedUserID;
            if (newdata.IsDescriptionLoaded)
            {
                IsDescriptionLoaded = true;
                Description = newdata.Description;
            }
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
                "ID = " + FormatValue(_ID),
                "ApplicationID = " + FormatValue(_ApplicationID),
                "EventTypeID = " + FormatValue(_EventTypeID),
                "GroupID = " + FormatValue(_GroupID),
                "UserID = " + FormatValue(_UserID),
                "CreatedUserID = " + FormatValue(_CreatedUserID),
                "Description = " + FormatValue(_Description)
            });
        }
    }

    [DataContract]
    public class EventCalendarSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class EventCalendarPage
    {
        [DataMember]
        public List<EventCalendar> Items { get; set; }

        [DataMember]
        public EventCalendar LastItem { get; set; }
    }

    [DataContract]
    public class EventCalendarPageBlock
    {
        [DataMember]
        public EventCalendarPage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class EventCalendarUpdateResult
    {
        [DataMember]
        public EventCalendar UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of EventCalendar records.
    /// </summary>
    [DataContract]
    public class EventCalendarSetConstraints
    {
        [DataMember]
        public ForeignKeyData<string> ApplicationIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> CreatedUserIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<int?> EventTypeIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> GroupIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> UserIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of ApplicationIDWrap, CreatedUserIDWrap, EventTypeIDWrap,
        /// GroupIDWrap, UserIDWrap, in this order, so equal key values give equal keys on the client
        /// and the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(
                    ApplicationIDWrap == null ? null : (object)ApplicationIDWrap.KeyValue,
                    CreatedUserIDWrap == null ? null : (object)CreatedUserIDWrap.KeyValue,
                    EventTypeIDWrap == null ? null : (object)EventTypeIDWrap.KeyValue,
                    GroupIDWrap == null ? null : (object)GroupIDWrap.KeyValue,
                    UserIDWrap == null ? null : (object)UserIDWrap.KeyValue);
            }
        }
    }

    [DataContract]
    public class EventCalendarSetConstraintsColl
    {
        [DataMember]
        public EventCalendarSetConstraints[] AvailableOnes { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public long AllCounts { get; set; }
    }
}
