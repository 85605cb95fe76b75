using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// A profile property of a user in an application.
    /// Key: ID. Natural key (LoadEntityByNature): PropName, ApplicationID, UserID.
    /// Delay-loaded: BinaryValue, StringValue.
    /// </summary>
    [DataContract]
    public class UserProfile : EntityBase
    {
        /// <summary>
        /// A new record holds all its values, so its delay-loaded fields count as loaded.
        /// </summary>
        public UserProfile()
        {
            IsBinaryValueLoaded = true;
            IsStringValueLoaded = true;
        }

        [DataMember]
        public long ID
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
        private long _ID;

        [DataMember]
        public string PropName
        {
            get { return _PropName; }
            set
            {
                if (!ValueEquals(_PropName, value))
                {
                    _PropName = value;
                    MarkChanged();
                }
            }
        }
        private string _PropName;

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
        public byte[] BinaryValue
        {
            get { return _BinaryValue; }
            set
            {
                if (!ValueEquals(_BinaryValue, value))
                {
                    _BinaryValue = value;
                    // Filling in a field that was not loaded is not a change.
                    if (IsBinaryValueLoaded)
                        MarkChanged();
                }
            }
        }
        private byte[] _BinaryValue;

        [DataMember]
        public bool IsBinaryValueLoaded { get; set; }

        [DataMember]
        public string StringValue
        {
            get { return _StringValue; }
            set
            {
                if (!ValueEquals(_StringValue, value))
                {
                    _StringValue = value;
                    // Filling in a field that was not loaded is not a change.
                    if (IsStringValueLoaded)
                        MarkChanged();
                }
            }
        }
        private string _StringValue;

        [DataMember]
        public bool IsStringValueLoaded { get; set; }

        public Application_ Application_Ref { get; set; }
        public UserProfileType UserProfileTypeRef { get; set; }
        public User UserRef { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public UserProfile ShallowCopy(bool allData = false, bool preserveState = false)
        {
            UserProfile copy = new UserProfile();
            copy._ID = _ID;
            copy._PropName = _PropName;
            copy._ApplicationID = _ApplicationID;
            copy._UserID = _UserID;
            copy._TypeID = _TypeID;
            copy._BinaryValue = CloneBytes(_BinaryValue);
            copy._StringValue = _StringValue;
            copy.IsBinaryValueLoaded = IsBinaryValueLoaded;
            copy.IsStringValueLoaded = IsStringValueLoaded;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(UserProfile newdata)
        {
            TypeID = newdata.TypeID;
            if (newdata.IsBinaryValueLoaded)
            {
                IsBinaryValueLoaded = true;
                BinaryValue = newdata.BinaryValue;
            }
            if (newdata.IsStringValueLoaded)
            {
                IsStringValueLoaded = true;
                StringValue = newdata.StringValue;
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
                "PropName = " + FormatValue(_PropName),
                "ApplicationID = " + FormatValue(_ApplicationID),
                "UserID = " + FormatValue(_UserID),
                "TypeID = " + FormatValue(_TypeID),
                "BinaryValue = " + FormatValue(_BinaryValue),
                "StringValue = " + FormatValue(_StringValue)
            });
        }
    }

    [DataContract]
    public class UserProfileSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class UserProfilePage
    {
        [DataMember]
        public List<UserProfile> Items { get; set; }

        [DataMember]
        public UserProfile LastItem { get; set; }
    }

    [DataContract]
    public class UserProfilePageBlock
    {
        [DataMember]
        public UserProfilePage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class UserProfileUpdateResult
    {
        [DataMember]
        public UserProfile UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of UserProfile records.
    /// </summary>
    [DataContract]
    public class UserProfileSetConstraints
    {
        [DataMember]
        public ForeignKeyData<string> ApplicationIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<int> TypeIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> UserIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of ApplicationIDWrap, TypeIDWrap, UserIDWrap, in this order, so
        /// equal key values give equal keys on the client and the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(
                    ApplicationIDWrap == null ? null : (object)ApplicationIDWrap.KeyValue,
                    TypeIDWrap == null ? null : (object)TypeIDWrap.KeyValue,
                    UserIDWrap == null ? null : (object)UserIDWrap.KeyValue);
            }
        }
    }

    [DataContract]
    public class UserProfileSetConstraintsColl
    {
        [DataMember]
        public UserProfileSetConstraints[] AvailableOnes { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public long AllCounts { get; set; }
    }
}
