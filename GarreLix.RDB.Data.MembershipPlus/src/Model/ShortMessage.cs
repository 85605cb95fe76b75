using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// A short message; replies point to their message through ReplyToID.
    /// Key: ID. Natural key (LoadEntityByNature): ID.
    /// Delay-loaded: MsgData.
    /// </summary>
    [DataContract]
    public class ShortMessage : EntityBase
    {
        /// <summary>
        /// A new record holds all its values, so its delay-loaded fields count as loaded.
        /// </summary>
        public ShortMessage()
        {
            IsMsgDataLoaded = true;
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
        public string FromID
        {
            get { return _FromID; }
            set
            {
                if (!ValueEquals(_FromID, value))
                {
                    _FromID = value;
                    MarkChanged();
                }
            }
        }
        private string _FromID;

        [DataMember]
        public string ToID
        {
            get { return _ToID; }
            set
            {
                if (!ValueEquals(_ToID, value))
                {
                    _ToID = value;
                    MarkChanged();
                }
            }
        }
        private string _ToID;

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
        public string ReplyToID
        {
            get { return _ReplyToID; }
            set
            {
                if (!ValueEquals(_ReplyToID, value))
                {
                    _ReplyToID = value;
                    MarkChanged();
                }
            }
        }
        private string _ReplyToID;

        [DataMember]
        public byte[] MsgData
        {
            get { return _MsgData; }
            set
            {
                if (!ValueEquals(_MsgData, value))
                {
                    _MsgData = value;
                    // Filling in a field that was not loaded is not a change.
                    if (IsMsgDataLoaded)
                        MarkChanged();
                }
            }
        }
        private byte[] _MsgData;

        [DataMember]
        public bool IsMsgDataLoaded { get; set; }

        public Application_ Application_Ref { get; set; }
        public ShortMessage UpperRef { get; set; }
        public ShortMessageType ShortMessageTypeRef { get; set; }
        public UserGroup UserGroupRef { get; set; }
        public User User_FromID { get; set; }
        public User User_ToID { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public ShortMessage ShallowCopy(bool allData = false, bool preserveState = false)
        {
            ShortMessage copy = new ShortMessage();
            copy._ID = _ID;
            copy._ApplicationID = _ApplicationID;
            copy._TypeID = _TypeID;
            copy._FromID = _FromID;
            copy._ToID = _ToID;
            copy._GroupID = _GroupID;
            copy._ReplyToID = _ReplyToID;
            copy._MsgData = CloneBytes(_MsgData);
            copy.IsMsgDataLoaded = IsMsgDataLoaded;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(ShortMessage newdata)
        {
            ApplicationID = newdata.ApplicationID;
            TypeID = newdata.TypeID;
            FromID = newdata.FromID;
            ToID = newdata.ToID;
            GroupID = newdata.GroupID;
            ReplyToID = newdata.ReplyToID;
            if (newdata.IsMsgDataLoaded)
            {
                IsMsgDataLoaded = true;
                MsgData = newdata.MsgData;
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
                "FromID = " + FormatValue(_FromID),
                "ToID = " + FormatValue(_ToID),
                "GroupID = " + FormatValue(_GroupID),
                "ReplyToID = " + FormatValue(_ReplyToID),
                "MsgData = " + FormatValue(_MsgData)
            });
        }
    }

    [DataContract]
    public class ShortMessageSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class ShortMessagePage
    {
        [DataMember]
        public List<ShortMessage> Items { get; set; }

        [DataMember]
        public ShortMessage LastItem { get; set; }
    }

    [DataContract]
    public class ShortMessagePageBlock
    {
        [DataMember]
        public ShortMessagePage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class ShortMessageUpdateResult
    {
        [DataMember]
        public ShortMessage UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of ShortMessage records.
    /// </summary>
    [DataContract]
    public class ShortMessageSetConstraints
    {
        [DataMember]
        public ForeignKeyData<string> ApplicationIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> FromIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> GroupIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> ReplyToIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> ToIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<int> TypeIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of ApplicationIDWrap, FromIDWrap, GroupIDWrap, ReplyToIDWrap,
        /// ToIDWrap, TypeIDWrap, in this order, so equal key values give equal keys on the client and
        /// the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(
                    ApplicationIDWrap == null ? null : (object)ApplicationIDWrap.KeyValue,
                    FromIDWrap == null ? null : (object)FromIDWrap.KeyValue,
                    GroupIDWrap == null ? null : (object)GroupIDWrap.KeyValue,
                    ReplyToIDWrap == null ? null : (object)ReplyToIDWrap.KeyValue,
                    ToIDWrap == null ? null : (object)ToIDWrap.KeyValue,
                    TypeIDWrap == null ? null : (object)TypeIDWrap.KeyValue);
            }
        }
    }

    [DataContract]
    public class ShortMessageSetConstraintsColl
    {
        [DataMember]
        public ShortMessageSetConstraints[] AvailableOnes { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public long AllCounts { get; set; }
    }
}
