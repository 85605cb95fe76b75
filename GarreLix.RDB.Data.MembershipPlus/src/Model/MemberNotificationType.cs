using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// A kind of member notification.
    /// Key: ID. Natural key (LoadEntityByNature): ID.
    /// </summary>
    [DataContract]
    public class MemberNotificationType : EntityBase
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

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public MemberNotificationType ShallowCopy(bool allData = false, bool preserveState = false)
        {
            MemberNotificationType copy = new MemberNotificationType();
            copy._ID = _ID;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(MemberNotificationType newdata)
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
                "ID = " + FormatValue(_ID)
            });
        }
    }

    [DataContract]
    public class MemberNotificationTypeSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class MemberNotificationTypePage
    {
        [DataMember]
        public List<MemberNotificationType> Items { get; set; }

        [DataMember]
        public MemberNotificationType LastItem { get; set; }
    }

    [DataContract]
    public class MemberNotificationTypePageBlock
    {
        [DataMember]
        public MemberNotificationTypePage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class MemberNotificationTypeUpdateResult
    {
        [DataMember]
        public MemberNotificationType UpdatedItem { get; set; }
    }
}
