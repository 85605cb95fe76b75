using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// The value type and serialization of profile properties.
    /// Key: ID. Natural key (LoadEntityByNature): ClrType, SerializationProvider, SerializeType.
    /// </summary>
    [DataContract]
    public class UserProfileType : EntityBase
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
        public string ClrType
        {
            get { return _ClrType; }
            set
            {
                if (!ValueEquals(_ClrType, value))
                {
                    _ClrType = value;
                    MarkChanged();
                }
            }
        }
        private string _ClrType;

        [DataMember]
        public string SerializationProvider
        {
            get { return _SerializationProvider; }
            set
            {
                if (!ValueEquals(_SerializationProvider, value))
                {
                    _SerializationProvider = value;
                    MarkChanged();
                }
            }
        }
        private string _SerializationProvider;

        [DataMember]
        public string SerializeType
        {
            get { return _SerializeType; }
            set
            {
                if (!ValueEquals(_SerializeType, value))
                {
                    _SerializeType = value;
                    MarkChanged();
                }
            }
        }
        private string _SerializeType;

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public UserProfileType ShallowCopy(bool allData = false, bool preserveState = false)
        {
            UserProfileType copy = new UserProfileType();
            copy._ID = _ID;
            copy._ClrType = _ClrType;
            copy._SerializationProvider = _SerializationProvider;
            copy._SerializeType = _SerializeType;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(UserProfileType newdata)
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
                "ID = " + FormatValue(_ID),
                "ClrType = " + FormatValue(_ClrType),
                "SerializationProvider = " + FormatValue(_SerializationProvider),
                "SerializeType = " + FormatValue(_SerializeType)
            });
        }
    }

    [DataContract]
    public class UserProfileTypeSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class UserProfileTypePage
    {
        [DataMember]
        public List<UserProfileType> Items { get; set; }

        [DataMember]
        public UserProfileType LastItem { get; set; }
    }

    [DataContract]
    public class UserProfileTypePageBlock
    {
        [DataMember]
        public UserProfileTypePage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class UserProfileTypeUpdateResult
    {
        [DataMember]
        public UserProfileType UpdatedItem { get; set; }
    }
}
