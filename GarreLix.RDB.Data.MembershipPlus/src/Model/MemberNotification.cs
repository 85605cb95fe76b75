using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// A notification sent to a member of an application.
    /// Key: ID. Natural key (LoadEntityByNature): ID.
    /// Delay-loaded: NoticeMsg, NoticeData.
    /// </summary>
    [DataContract]
    public class MemberNotification : EntityBase
    {
        /// <summary>
        /// A new record holds all its values, so its delay-loaded fields count as loaded.
        /// </summary>
        public MemberNotification()
        {
            IsNoticeMsgLoaded = true;
            IsNoticeDataLoaded = true;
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
        public int TypeID
        {
            get { return _TypeID; }
            set
            {
                if (!ValueEquals(_TypeID, value))
                {
                    _TypeID = value;
                    MarkChanged();
                }
            }
        }
        private int _TypeID;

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
        public string NoticeMsg
        {
            get { return _NoticeMsg; }
            set
            {
                if (!ValueEquals(_NoticeMsg, value))
                {
                    _NoticeMsg = value;
                    // Filling in a field that was not loaded is not a change.
                    if (IsNoticeMsgLoaded)
                        MarkChanged();
                }
            }
        }
        private string _NoticeMsg;

        [DataMember]
        public bool IsNoticeMsgLoaded { get; set; }

        [DataMember]
        public string NoticeData
        {
            get { return _NoticeData; }
            set
            {
                if (!ValueEquals(_NoticeData, value))
                {
                    _NoticeData = value;
                    // Filling in a field that was not loaded is not a change.
                    if (IsNoticeDataLoaded)
                        MarkChanged();
                }
            }
        }
        private string _NoticeData;

        [DataMember]
        public bool IsNoticeDataLoaded { get; set; }

        public Application_ Application_Ref { get; set; }
        public MemberNotificationType MemberNotificationTypeRef { get; set; }
        public User UserRef { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public MemberNotification ShallowCopy(bool allData = false, bool preserveState = false)
        {
            MemberNotification copy = new MemberNotification();
            copy._ID = _ID;
            copy._ApplicationID = _ApplicationID;
            copy._TypeID = _TypeID;
            copy._UserID = _UserID;
            copy._NoticeMsg = _NoticeMsg;
            copy._NoticeData = _NoticeData;
            copy.IsNoticeMsgLoaded = IsNoticeMsgLoaded;
            copy.IsNoticeDataLoaded = IsNoticeDataLoaded;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(MemberNotification newdata)
        {
            ApplicationID = newdata.ApplicationID;
            TypeID = newdata.TypeID;
            UserID = newdata.UserID;
            if (newdata.IsNoticeMsgLoaded)
            {
                IsNoticeMsgLoaded = true;
                NoticeMsg = newdata.NoticeMsg;
            }
            if (newdata.IsNoticeDataLoaded)
            {
                IsNoticeDataLoaded = true;
                NoticeData = newdata.NoticeData;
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
                "TypeID = " + FormatValue(_TypeID),
                "UserID = " + FormatValue(_UserID),
                "NoticeMsg = " + FormatValue(_NoticeMsg),
                "NoticeData = " + FormatValue(_NoticeData)
            });
        }
    }

    [DataContract]
    public class MemberNotificationSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class MemberNotificationPage
    {
        [DataMember]
        public List<MemberNotification> Items { get; set; }

        [DataMember]
        public MemberNotification LastItem { get; set; }
    }

    [DataContract]
    public class MemberNotificationPageBlock
    {
        [DataMember]
        public MemberNotificationPage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class MemberNotificationUpdateResult
    {
        [DataMember]
        public MemberNotification UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of MemberNotification records.
    /// </summary>
    [DataContract]
    public class MemberNotificationSetConstraints
    {
        [DataMember]
        public ForeignKeyData<string> ApplicationIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<int> TypeIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> UserIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of ApplicationIDWrap, TypeIDWrap, UserIDWrap, in this order, so
        /// equal key values give equal keys on the client and the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(
                    ApplicationIDWrap == null ? null : (object)ApplicationIDWrap.KeyValue,
                    TypeIDWrap == null ? null : (object)TypeIDWrap.KeyValue,
                    UserIDWrap == null ? null : (object)UserIDWrap.KeyValue);
            }
        }
    }

    [DataContract]
    public class MemberNotificationSetConstraintsColl
    {
        [DataMember]
        public MemberNotificationSetConstraints[] AvailableOnes { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public long AllCounts { get; set; }
    }
}
