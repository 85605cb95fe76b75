using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// The state of a SignalR host of an application.
    /// Key: HostName, ApplicationID. Natural key (LoadEntityByNature): HostName, ApplicationID.
    /// </summary>
    [DataContract]
    public class SignalRHostState : EntityBase
    {
        [DataMember]
        public string HostName
        {
            get { return _HostName; }
            set
            {
                if (!ValueEquals(_HostName, value))
                {
                    _HostName = value;
                    MarkChanged();
                }
            }
        }
        private string _HostName;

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
        public SignalRHostState ShallowCopy(bool allData = false, bool preserveState = false)
        {
            SignalRHostState copy = new SignalRHostState();
            copy._HostName = _HostName;
            copy._ApplicationID = _ApplicationID;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(SignalRHostState newdata)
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
                "HostName = " + FormatValue(_HostName),
                "ApplicationID = " + FormatValue(_ApplicationID)
            });
        }
    }

    [DataContract]
    public class SignalRHostStateSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class SignalRHostStatePage
    {
        [DataMember]
        public List<SignalRHostState> Items { get; set; }

        [DataMember]
        public SignalRHostState LastItem { get; set; }
    }

    [DataContract]
    public class SignalRHostStatePageBlock
    {
        [DataMember]
        public SignalRHostStatePage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class SignalRHostStateUpdateResult
    {
        [DataMember]
        public SignalRHostState UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of SignalRHostState records.
    /// </summary>
    [DataContract]
    public class SignalRHostStateSetConstraints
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
