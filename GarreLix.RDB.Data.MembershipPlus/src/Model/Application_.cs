using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// An application.
    /// Key: ID. Natural key (LoadEntityByNature): Name.
    /// </summary>
    [DataContract]
    public class Application_ : EntityBase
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
        public string Name
        {
            get { return _Name; }
            set
            {
                if (!ValueEquals(_Name, value))
                {
                    _Name = value;
                    MarkChanged();
                }
            }
        }
        private string _Name;

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public Application_ ShallowCopy(bool allData = false, bool preserveState = false)
        {
            Application_ copy = new Application_();
            copy._ID = _ID;
            copy._Name = _Name;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(Application_ newdata)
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
                "Name = " + FormatValue(_Name)
            });
        }
    }

    [DataContract]
    public class Application_Set
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class Application_Page
    {
        [DataMember]
        public List<Application_> Items { get; set; }

        [DataMember]
        public Application_ LastItem { get; set; }
    }

    [DataContract]
    public class Application_PageBlock
    {
        [DataMember]
        public Application_Page[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class Application_UpdateResult
    {
        [DataMember]
        public Application_ UpdatedItem { get; set; }
    }
}
