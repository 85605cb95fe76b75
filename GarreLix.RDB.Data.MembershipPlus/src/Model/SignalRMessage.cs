using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// A SignalR message of an application.
    /// Key: ID. Natural key (LoadEntityByNature): TimeStamp.
    /// </summary>
    [DataContract]
    public class SignalRMessage : EntityBase
    {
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
        public long TimeStamp
        {
            get { return _TimeStamp; }
            set
            {
                if (!ValueEquals(_TimeStamp, value))
                {
                    _TimeStamp = value;
                    MarkChanged();
                }
            }
        }
        private long _TimeStamp;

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

        public Application_ Application_Ref { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public SignalRMessage ShallowCopy(bool allData = false, bool preserveState = false)
        {
            SignalRMessage copy = new SignalRMessage();
            copy._ID = _ID;
            copy._TimeStamp = _TimeStamp;
            copy._ApplicationID = _ApplicationID;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(SignalRMessage newdata)
        {
            ApplicationID = newdata.ApplicationID;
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
                "TimeStamp = " + FormatValue(_TimeStamp),
                "ApplicationID = " + FormatValue(_ApplicationID)
            });
        }
    }

    [DataContract]
    public class SignalRMessageSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class SignalRMessagePage
    {
        [DataMember]
        public List<SignalRMessage> Items { get; set; }

        [DataMember]
        public SignalRMessage LastItem { get; set; }
    }

    [DataContract]
    public class SignalRMessagePageBlock
    {
        [DataMember]
        public SignalRMessagePage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class SignalRMessageUpdateResult
    {
        [DataMember]
        public SignalRMessage UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of SignalRMessage records.
    /// </summary>
    [DataContract]
    public class SignalRMessageSetConstraints
    {
        [DataMember]
        public ForeignKeyData<string> ApplicationIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of ApplicationIDWrap, in this order, so equal key values give
        /// equal keys on the client and the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(ApplicationIDWrap == null ? null : (object)ApplicationIDWrap.KeyValue);
            }
        }
    }
}
