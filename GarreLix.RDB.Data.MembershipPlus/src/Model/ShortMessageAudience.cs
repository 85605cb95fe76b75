using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// A receiver of a short message.
    /// Key: MsgID, UserID. Natural key (LoadEntityByNature): MsgID, UserID.
    /// </summary>
    [DataContract]
    public class ShortMessageAudience : EntityBase
    {
        [DataMember]
        public string MsgID
        {
            get { return _MsgID; }
            set
            {
                if (!ValueEquals(_MsgID, value))
                {
                    _MsgID = value;
                    MarkChanged();
                }
            }
        }
        private string _MsgID;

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

        public ShortMessage ShortMessageRef { get; set; }
        public User UserRef { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public ShortMessageAudience ShallowCopy(bool allData = false, bool preserveState = false)
        {
            ShortMessageAudience copy = new ShortMessageAudience();
            copy._MsgID = _MsgID;
            copy._UserID = _UserID;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(ShortMessageAudience newdata)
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
                "MsgID = " + FormatValue(_MsgID),
                "UserID = " + FormatValue(_UserID)
            });
        }
    }

    [DataContract]
    public class ShortMessageAudienceSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class ShortMessageAudiencePage
    {
        [DataMember]
        public List<ShortMessageAudience> Items { get; set; }

        [DataMember]
        public ShortMessageAudience LastItem { get; set; }
    }

    [DataContract]
    public class ShortMessageAudiencePageBlock
    {
        [DataMember]
        public ShortMessageAudiencePage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class ShortMessageAudienceUpdateResult
    {
        [DataMember]
        public ShortMessageAudience UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of ShortMessageAudience records.
    /// </summary>
    [DataContract]
    public class ShortMessageAudienceSetConstraints
    {
        [DataMember]
        public ForeignKeyData<string> MsgIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> UserIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of MsgIDWrap, UserIDWrap, in this order, so equal key values give
        /// equal keys on the client and the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(
                    MsgIDWrap == null ? null : (object)MsgIDWrap.KeyValue,
                    UserIDWrap == null ? null : (object)UserIDWrap.KeyValue);
            }
        }
    }

    [DataContract]
    public class ShortMessageAudienceSetConstraintsColl
    {
        [DataMember]
        public ShortMessageAudienceSetConstraints[] AvailableOnes { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public long AllCounts { get; set; }
    }
}
