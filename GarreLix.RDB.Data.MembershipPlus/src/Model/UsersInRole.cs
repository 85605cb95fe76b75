using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// The assignment of a user to a role, made by an administrator.
    /// Key: RoleID, UserID. Natural key (LoadEntityByNature): RoleID, UserID.
    /// </summary>
    [DataContract]
    public class UsersInRole : EntityBase
    {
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
        public string AdminID
        {
            get { return _AdminID; }
            set
            {
                if (!ValueEquals(_AdminID, value))
                {
                    _AdminID = value;
                    MarkChanged();
                }
            }
        }
        private string _AdminID;

        public Role RoleRef { get; set; }
        public User User_UserID { get; set; }
        public User User_AdminID { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public UsersInRole ShallowCopy(bool allData = false, bool preserveState = false)
        {
            UsersInRole copy = new UsersInRole();
            copy._RoleID = _RoleID;
            copy._UserID = _UserID;
            copy._AdminID = _AdminID;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(UsersInRole newdata)
        {
            AdminID = newdata.AdminID;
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
                "RoleID = " + FormatValue(_RoleID),
                "UserID = " + FormatValue(_UserID),
                "AdminID = " + FormatValue(_AdminID)
            });
        }
    }

    [DataContract]
    public class UsersInRoleSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class UsersInRolePage
    {
        [DataMember]
        public List<UsersInRole> Items { get; set; }

        [DataMember]
        public UsersInRole LastItem { get; set; }
    }

    [DataContract]
    public class UsersInRolePageBlock
    {
        [DataMember]
        public UsersInRolePage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class UsersInRoleUpdateResult
    {
        [DataMember]
        public UsersInRole UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of UsersInRole records.
    /// </summary>
    [DataContract]
    public class UsersInRoleSetConstraints
    {
        [DataMember]
        public ForeignKeyData<string> AdminIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<int> RoleIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> UserIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of AdminIDWrap, RoleIDWrap, UserIDWrap, in this order, so equal
        /// key values give equal keys on the client and the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(
                    AdminIDWrap == null ? null : (object)AdminIDWrap.KeyValue,
                    RoleIDWrap == null ? null : (object)RoleIDWrap.KeyValue,
                    UserIDWrap == null ? null : (object)UserIDWrap.KeyValue);
            }
        }
    }

    [DataContract]
    public class UsersInRoleSetConstraintsColl
    {
        [DataMember]
        public UsersInRoleSetConstraints[] AvailableOnes { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public long AllCounts { get; set; }
    }
}
