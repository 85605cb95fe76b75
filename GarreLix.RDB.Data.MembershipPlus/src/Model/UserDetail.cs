using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// The details of a user in an application.
    /// Key: ID. Natural key (LoadEntityByNature): ApplicationID, UserID.
    /// Delay-loaded: Description, Photo.
    /// </summary>
    [DataContract]
    public class UserDetail : EntityBase
    {
        /// <summary>
        /// A new record holds all its values, so its delay-loaded fields count as loaded.
        /// </summary>
        public UserDetail()
        {
            IsDescriptionLoaded = true;
            IsPhotoLoaded = true;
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

        [DataMember]
        public byte[] Photo
        {
            get { return _Photo; }
            set
            {
                if (!ValueEquals(_Photo, value))
                {
                    _Photo = value;
                    // Filling in a field that was not loaded is not a change.
                    if (IsPhotoLoaded)
                        MarkChanged();
                }
            }
        }
        private byte[] _Photo;

        [DataMember]
        public bool IsPhotoLoaded { get; set; }

        public Application_ Application_Ref { get; set; }
        public User UserRef { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public UserDetail ShallowCopy(bool allData = false, bool preserveState = false)
        {
            UserDetail copy = new UserDetail();
            copy._ID = _ID;
            copy._ApplicationID = _ApplicationID;
            copy._UserID = _UserID;
            copy._Description = _Description;
            copy._Photo = CloneBytes(_Photo);
            copy.IsDescriptionLoaded = IsDescriptionLoaded;
            copy.IsPhotoLoaded = IsPhotoLoaded;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(UserDetail newdata)
        {
            if (newdata.IsDescriptionLoaded)
            {
                IsDescriptionLoaded = true;
                Description = newdata.Description;
            }
            if (newdata.IsPhotoLoaded)
            {
                IsPhotoLoaded = true;
                Photo = newdata.Photo;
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
                "UserID = " + FormatValue(_UserID),
                "Description = " + FormatValue(_Description),
                "Photo = " + FormatValue(_Photo)
            });
        }
    }

    [DataContract]
    public class UserDetailSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class UserDetailPage
    {
        [DataMember]
        public List<UserDetail> Items { get; set; }

        [DataMember]
        public UserDetail LastItem { get; set; }
    }

    [DataContract]
    public class UserDetailPageBlock
    {
        [DataMember]
        public UserDetailPage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class UserDetailUpdateResult
    {
        [DataMember]
        public UserDetail UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of UserDetail records.
    /// </summary>
    [DataContract]
    public class UserDetailSetConstraints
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

    [DataContract]
    public class UserDetailSetConstraintsColl
    {
        [DataMember]
        public UserDetailSetConstraints[] AvailableOnes { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public long AllCounts { get; set; }
    }
}
