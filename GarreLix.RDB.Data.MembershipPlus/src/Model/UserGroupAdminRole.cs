using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// A role that administers a user group.
    /// Key: GroupID, RoleID. Natural key (LoadEntityByNature): GroupID, RoleID.
    /// </summary>
    [DataContract]
    public class UserGroupAdminRole : EntityBase
    {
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
        public int RoleID
        {
            get { return _RoleID; }
            set
            {
                if (!ValueEquals(_RoleID, value))
                {
                    _RoleID = value;
                    MarkChanged();
                }
            }
        }
        private int _RoleID;

        public Role RoleRef { get; set; }
        public UserGroup UserGroupRef { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public UserGroupAdminRole ShallowCopy(bool allData = false, bool preserveState = false)
        {
            UserGroupAdminRole copy = new UserGroupAdminRole();
            copy._GroupID = _GroupID;
            copy._RoleID = _RoleID;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(UserGroupAdminRole newdata)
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
                "GroupID = " + FormatValue(_GroupID),
                "RoleID = " + FormatValue(_RoleID)
            });
        }
    }

    [DataContract]
    public class UserGroupAdminRoleSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class UserGroupAdminRolePage
    {
        [DataMember]
        public List<UserGroupAdminRole> Items { get; set; }

        [DataMember]
        public UserGroupAdminRole LastItem { get; set; }
    }

    [DataContract]
    public class UserGroupAdminRolePageBlock
    {
        [DataMember]
        public UserGroupAdminRolePage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class UserGroupAdminRoleUpdateResult
    {
        [DataMember]
        public UserGroupAdminRole UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of UserGroupAdminRole records.
    /// </summary>
    [DataContract]
    public class UserGroupAdminRoleSetConstraints
    {
        [DataMember]
        public ForeignKeyData<string> GroupIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<int> RoleIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of GroupIDWrap, RoleIDWrap, in this order, so equal key values
        /// give equal keys on the client and the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(
                    GroupIDWrap == null ? null : (object)GroupIDWrap.KeyValue,
                    RoleIDWrap == null ? null : (object)RoleIDWrap.KeyValue);
            }
        }
    }

    [DataContract]
    public class UserGroupAdminRoleSetConstraintsColl
    {
        [DataMember]
        public UserGroupAdminRoleSetConstraints[] AvailableOnes { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public long AllCounts { get; set; }
    }
}
