using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// An announcement of an application, optionally for a user group.
    /// Key: ID. Natural key (LoadEntityByNature): ID.
    /// Delay-loaded: Description.
    /// </summary>
    [DataContract]
    public class Announcement : EntityBase
    {
        /// <summary>
        /// A new record holds all its values, so its delay-loaded fields count as loaded.
        /// </summary>
        public Announcement()
        {
            IsDescriptionLoaded = true;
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
        public string CreatedUserID
        {
            get { return _CreatedUserID; }
            set
            {
                if (!ValueEquals(_CreatedUserID, value))
                {
                    _CreatedUserID = value;
                    MarkChanged();
                }
            }
        }
        private string _CreatedUserID;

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
        public UserGroup UserGroupRef { get; set; }
        public User UserRef { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public Announcement ShallowCopy(bool allData = false, bool preserveState = false)
        {
            Announcement copy = new Announcement();
            copy._ID = _ID;
            copy._ApplicationID = _ApplicationID;
            copy._GroupID = _GroupID;
            copy._CreatedUserID = _CreatedUserID;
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
        public void UpdateChanges(Announcement newdata)
        {
            ApplicationID = newdata.ApplicationID;
            GroupID = newdata.GroupID;
            CreatedUserID = newdata.CreatedUserID;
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
                "ApplicationID = " + FormatValue(_ApplicationID),
                "GroupID = " + FormatValue(_GroupID),
                "CreatedUserID = " + FormatValue(_CreatedUserID),
                "Description = " + FormatValue(_Description)
            });
        }
    }

    [DataContract]
    public class AnnouncementSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class AnnouncementPage
    {
        [DataMember]
        public List<Announcement> Items { get; set; }

        [DataMember]
        public Announcement LastItem { get; set; }
    }

    [DataContract]
    public class AnnouncementPageBlock
    {
        [DataMember]
        public AnnouncementPage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class AnnouncementUpdateResult
    {
        [DataMember]
        public Announcement UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of Announcement records.
    /// </summary>
    [DataContract]
    public class AnnouncementSetConstraints
    {
        [DataMember]
        public ForeignKeyData<string> ApplicationIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> CreatedUserIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> GroupIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of ApplicationIDWrap, CreatedUserIDWrap, GroupIDWrap, in this
        /// order, so equal key values give equal keys on the client and the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(
                    ApplicationIDWrap == null ? null : (object)ApplicationIDWrap.KeyValue,
                    CreatedUserIDWrap == null ? null : (object)CreatedUserIDWrap.KeyValue,
                    GroupIDWrap == null ? null : (object)GroupIDWrap.KeyValue);
            }
        }
    }

    [DataContract]
    public class AnnouncementSetConstraintsColl
    {
        [DataMember]
        public AnnouncementSetConstraints[] AvailableOnes { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public long AllCounts { get; set; }
    }
}
