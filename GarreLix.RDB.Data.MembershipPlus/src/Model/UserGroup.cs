using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// A user group of an application; groups form a tree through ParentID.
    /// Key: ID. Natural key (LoadEntityByNature): ID.
    /// Delay-loaded: GroupDescription.
    /// </summary>
    [DataContract]
    public class UserGroup : EntityBase
    {
        /// <summary>
        /// A new record holds all its values, so its delay-loaded fields count as loaded.
        /// </summary>
        public UserGroup()
        {
            IsGroupDescriptionLoaded = true;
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
        public int GroupTypeID
        {
            get { return _GroupTypeID; }
            set
            {
                if (!ValueEquals(_GroupTypeID, value))
                {
                    _GroupTypeID = value;
                    MarkChanged();
                }
            }
        }
        private int _GroupTypeID;

        [DataMember]
        public string ParentID
        {
            get { return _ParentID; }
            set
            {
                if (!ValueEquals(_ParentID, value))
                {
                    _ParentID = value;
                    MarkChanged();
                }
            }
        }
        private string _ParentID;

        [DataMember]
        public string GroupDescription
        {
            get { return _GroupDescription; }
            set
            {
                if (!ValueEquals(_GroupDescription, value))
                {
                    _GroupDescription = value;
                    // Filling in a field that was not loaded is not a change.
                    if (IsGroupDescriptionLoaded)
                        MarkChanged();
                }
            }
        }
        private string _GroupDescription;

        [DataMember]
        public bool IsGroupDescriptionLoaded { get; set; }

        public Application_ Application_Ref { get; set; }
        public UserGroup UpperRef { get; set; }
        public UserGroupType UserGroupTypeRef { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public UserGroup ShallowCopy(bool allData = false, bool preserveState = false)
        {
            UserGroup copy = new UserGroup();
            copy._ID = _ID;
            copy._ApplicationID = _ApplicationID;
            copy._GroupTypeID = _GroupTypeID;
            copy._ParentID = _ParentID;
            copy._GroupDescription = _GroupDescription;
            copy.IsGroupDescriptionLoaded = IsGroupDescriptionLoaded;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(UserGroup newdata)
        {
            ApplicationID = newdata.ApplicationID;
            GroupTypeID = newdata.GroupTypeID;
            ParentID = newdata.ParentID;
            if (newdata.IsGroupDescriptionLoaded)
            {
                IsGroupDescriptionLoaded = true;
                GroupDescription = newdata.GroupDescription;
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
                "GroupTypeID = " + FormatValue(_GroupTypeID),
                "ParentID = " + FormatValue(_ParentID),
                "GroupDescription = " + FormatValue(_GroupDescription)
            });
        }
    }

    [DataContract]
    public class UserGroupSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class UserGroupPage
    {
        [DataMember]
        public List<UserGroup> Items { get; set; }

        [DataMember]
        public UserGroup LastItem { get; set; }
    }

    [DataContract]
    public class UserGroupPageBlock
    {
        [DataMember]
        public UserGroupPage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class UserGroupUpdateResult
    {
        [DataMember]
        public UserGroup UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of UserGroup records.
    /// </summary>
    [DataContract]
    public class UserGroupSetConstraints
    {
        [DataMember]
        public ForeignKeyData<string> ApplicationIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<int> GroupTypeIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> ParentIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of ApplicationIDWrap, GroupTypeIDWrap, ParentIDWrap, in this
        /// order, so equal key values give equal keys on the client and the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(
                    ApplicationIDWrap == null ? null : (object)ApplicationIDWrap.KeyValue,
                    GroupTypeIDWrap == null ? null : (object)GroupTypeIDWrap.KeyValue,
                    ParentIDWrap == null ? null : (object)ParentIDWrap.KeyValue);
            }
        }
    }

    [DataContract]
    public class UserGroupSetConstraintsColl
    {
        [DataMember]
        public UserGroupSetConstraints[] AvailableOnes { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public long AllCounts { get; set; }
    }
}
