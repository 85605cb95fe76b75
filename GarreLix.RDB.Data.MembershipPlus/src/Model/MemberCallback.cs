using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// A callback channel of an application member.
    /// Key: ChannelID, HubID, ApplicationID, UserID. Natural key (LoadEntityByNature): ChannelID, HubID, ApplicationID, UserID.
    /// </summary>
    [DataContract]
    public class MemberCallback : EntityBase
    {
        [DataMember]
        public string ChannelID
        {
            get { return _ChannelID; }
            set
            {
                if (!ValueEquals(_ChannelID, value))
                {
                    _ChannelID = value;
                    MarkChanged();
                }
            }
        }
        private string _ChannelID;

        [DataMember]
        public string HubID
        {
            get { return _HubID; }
            set
            {
                if (!ValueEquals(_HubID, value))
                {
                    _HubID = value;
                    MarkChanged();
                }
            }
        }
        private string _HubID;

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

        public UserAppMember UserAppMemberRef { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public MemberCallback ShallowCopy(bool allData = false, bool preserveState = false)
        {
            MemberCallback copy = new MemberCallback();
            copy._ChannelID = _ChannelID;
            copy._HubID = _HubID;
            copy._ApplicationID = _ApplicationID;
            copy._UserID = _UserID;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(MemberCallback newdata)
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
                "ChannelID = " + FormatValue(_ChannelID),
                "HubID = " + FormatValue(_HubID),
                "ApplicationID = " + FormatValue(_ApplicationID),
                "UserID = " + FormatValue(_UserID)
            });
        }
    }

    [DataContract]
    public class MemberCallbackSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class MemberCallbackPage
    {
        [DataMember]
        public List<MemberCallback> Items { get; set; }

        [DataMember]
        public MemberCallback LastItem { get; set; }
    }

    [DataContract]
    public class MemberCallbackPageBlock
    {
        [DataMember]
        public MemberCallbackPage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class MemberCallbackUpdateResult
    {
        [DataMember]
        public MemberCallback UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of MemberCallback records.
    /// </summary>
    [DataContract]
    public class MemberCallbackSetConstraints
    {
        [DataMember]
        public ForeignKeyData<string> ApplicationIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> UserIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of ApplicationIDWrap, UserIDWrap, in this order, so equal key
        /// values give equal keys on the client and the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(
                    ApplicationIDWrap == null ? null : (object)ApplicationIDWrap.KeyValue,
                    UserIDWrap == null ? null : (object)UserIDWrap.KeyValue);
            }
        }
    }
}
