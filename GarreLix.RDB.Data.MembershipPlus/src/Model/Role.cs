using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// A role of an application; roles form a tree through ParentID.
    /// Key: ID. Natural key (LoadEntityByNature): RoleName, ApplicationID, ParentID.
    /// Delay-loaded: Description.
    /// </summary>
    [DataContract]
    public class Role : EntityBase
    {
        /// <summary>
        /// A new record holds all its values, so its delay-loaded fields count as loaded.
        /// </summary>
        public Role()
        {
            IsDescriptionLoaded = true;
        }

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
        public string RoleName
        {
            get { return _RoleName; }
            set
            {
                if (!ValueEquals(_RoleName, value))
                {
                    _RoleName = value;
                    MarkChanged();
                }
            }
        }
        private string _RoleName;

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
        public int? ParentID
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
        private int? _ParentID;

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
        public Role UpperRef { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public Role ShallowCopy(bool allData = false, bool preserveState = false)
        {
            Role copy = new Role();
            copy._ID = _ID;
            copy._RoleName = _RoleName;
            copy._ApplicationID = _ApplicationID;
            copy._ParentID = _ParentID;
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
        public void UpdateChanges(Role newdata)
        {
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
                "RoleName = " + FormatValue(_RoleName),
                "ApplicationID = " + FormatValue(_ApplicationID),
                "ParentID = " + FormatValue(_ParentID),
                "Description = " + FormatValue(_Description)
            });
        }
    }

    [DataContract]
    public class RoleSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class RolePage
    {
        [DataMember]
        public List<Role> Items { get; set; }

        [DataMember]
        public Role LastItem { get; set; }
    }

    [DataContract]
    public class RolePageBlock
    {
        [DataMember]
        public RolePage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class RoleUpdateResult
    {
        [DataMember]
        public Role UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of Role records.
    /// </summary>
    [DataContract]
    public class RoleSetConstraints
    {
        [DataMember]
        public ForeignKeyData<string> ApplicationIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<int?> ParentIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of ApplicationIDWrap, ParentIDWrap, in this order, so equal key
        /// values give equal keys on the client and the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(
                    ApplicationIDWrap == null ? null : (object)ApplicationIDWrap.KeyValue,
                    ParentIDWrap == null ? null : (object)ParentIDWrap.KeyValue);
            }
        }
    }

    [DataContract]
    public class RoleSetConstraintsColl
    {
        [DataMember]
        public RoleSetConstraints[] AvailableOnes { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public long AllCounts { get; set; }
    }
}
