using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// A past change of a user's role, made by an operator.
    /// Key: ID. Natural key (LoadEntityByNature): ChangeDate, RoleID, UserID.
    /// </summary>
    [DataContract]
    public class UsersRoleHistory : EntityBase
    {
        [DataMember]
        public int ID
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
        private int _ID;

        [DataMember]
        public DateTime ChangeDate
        {
            get { return _ChangeDate; }
            set
            {
                if (!ValueEquals(_ChangeDate, value))
                {
                    _ChangeDate = value;
                    MarkChanged();
                }
            }
        }
        private DateTime _ChangeDate;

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
        public string OperatorID
        {
            get { return _OperatorID; }
            set
            {
                if (!ValueEquals(_OperatorID, value))
                {
                    _OperatorID = value;
                    MarkChanged();
                }
            }
        }
        private string _OperatorID;

        public Role RoleRef { get; set; }
        public User User_UserID { get; set; }
        public User User_OperatorID { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public UsersRoleHistory ShallowCopy(bool allData = false, bool preserveState = false)
        {
            UsersRoleHistory copy = new UsersRoleHistory();
            copy._ID = _ID;
            copy._ChangeDate = _ChangeDate;
            copy._RoleID = _RoleID;
            copy._UserID = _UserID;
            copy._OperatorID = _OperatorID;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(UsersRoleHistory newdata)
        {
            OperatorID = newdata.OperatorID;
        }

        /// <summary>
        /// Brings DateTime values to UTC.
        /// </summary>
        public void NormalizeValues()
        {
            _ChangeDate = ToUtc(_ChangeDate);
        }

        public override string ToString()
        {
            return string.Join("\n", new string[]
            {
                "ID = " + FormatValue(_ID),
                "ChangeDate = " + FormatValue(_ChangeDate),
                "RoleID = " + FormatValue(_RoleID),
                "UserID = " + FormatValue(_UserID),
                "OperatorID = " + FormatValue(_OperatorID)
            });
        }
    }

    [DataContract]
    public class UsersRoleHistorySet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class UsersRoleHistoryPage
    {
        [DataMember]
        public List<UsersRoleHistory> Items { get; set; }

        [DataMember]
        public UsersRoleHistory LastItem { get; set; }
    }

    [DataContract]
    public class UsersRoleHistoryPageBlock
    {
        [DataMember]
        public UsersRoleHistoryPage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class UsersRoleHistoryUpdateResult
    {
        [DataMember]
        public UsersRoleHistory UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of UsersRoleHistory records.
    /// </summary>
    [DataContract]
    public class UsersRoleHistorySetConstraints
    {
        [DataMember]
        public ForeignKeyData<string> OperatorIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<int> RoleIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> UserIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of OperatorIDWrap, RoleIDWrap, UserIDWrap, in this order, so equal
        /// key values give equal keys on the client and the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(
                    OperatorIDWrap == null ? null : (object)OperatorIDWrap.KeyValue,
                    RoleIDWrap == null ? null : (object)RoleIDWrap.KeyValue,
                    UserIDWrap == null ? null : (object)UserIDWrap.KeyValue);
            }
        }
    }

    [DataContract]
    public class UsersRoleHistorySetConstraintsColl
    {
        [DataMember]
        public UsersRoleHistorySetConstraints[] AvailableOnes { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public long AllCounts { get; set; }
    }
}
