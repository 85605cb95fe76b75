using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// A user.
    /// Key: ID. Natural key (LoadEntityByNature): Username.
    /// </summary>
    [DataContract]
    public class User : EntityBase
    {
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
        public string Username
        {
            get { return _Username; }
            set
            {
                if (!ValueEquals(_Username, value))
                {
                    _Username = value;
                    MarkChanged();
                }
            }
        }
        private string _Username;

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public User ShallowCopy(bool allData = false, bool preserveState = false)
        {
            User copy = new User();
            copy._ID = _ID;
            copy._Username = _Username;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(User newdata)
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
                "Username = " + FormatValue(_Username)
            });
        }
    }

    [DataContract]
    public class UserSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class UserPage
    {
        [DataMember]
        public List<User> Items { get; set; }

        [DataMember]
        public User LastItem { get; set; }
    }

    [DataContract]
    public class UserPageBlock
    {
        [DataMember]
        public UserPage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class UserUpdateResult
    {
        [DataMember]
        public User UpdatedItem { get; set; }
    }
}
