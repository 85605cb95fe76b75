using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// The membership of a user in a user group.
    /// Key: UserGroupID, UserID. Natural key (LoadEntityByNature): UserGroupID, UserID.
    /// </summary>
    [DataContract]
    public class UserGroupMember : EntityBase
    {
        [DataMember]
        public string UserGroupID
        {
            get { return _UserGroupID; }
            set
            {
                if (!ValueEquals(_UserGroupID, value))
                {
                    _UserGroupID = value;
                    MarkChanged();
                }
            }
        }
        private string _UserGroupID;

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

        public UserGroup UserGroupRef { get; set; }
        public User UserRef { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public UserGroupMember ShallowCopy(bool allData = false, bool preserveState = false)
        {
            UserGroupMember copy = new UserGroupMember();
            copy._UserGroupID = _UserGroupID;
            copy._UserID = _UserID;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(UserGroupMember newdata)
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
                "UserGroupID = " + FormatValue(_UserGroupID),
                "UserID = " + FormatValue(_UserID)
            });
        }
    }

    [DataContract]
    public class UserGroupMemberSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class UserGroupMemberPage
    {
        [DataMember]
        public List<UserGroupMember> Items { get; set; }

        [DataMember]
        public UserGroupMember LastItem { get; set; }
    }

    [DataContract]
    public class UserGroupMemberPageBlock
    {
        [DataMember]
        public UserGroupMemberPage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class UserGroupMemberUpdateResult
    {
        [DataMember]
        public UserGroupMember UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of UserGroupMember records.
    /// </summary>
    [DataContract]
    public class UserGroupMemberSetConstraints
    {
        [DataMember]
        public ForeignKeyData<string> UserGroupIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> UserIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of UserGroupIDWrap, UserIDWrap, in this order, so equal key values
        /// give equal keys on the client and the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(
                    UserGroupIDWrap == null ? null : (object)UserGroupIDWrap.KeyValue,
                    UserIDWrap == null ? null : (object)UserIDWrap.KeyValue);
            }
        }
    }

    [DataContract]
    public class UserGroupMemberSetConstraintsColl
    {
        [DataMember]
        public UserGroupMemberSetConstraints[] AvailableOnes { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public long AllCounts { get; set; }
    }
}
