using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// An attachment of a short message.
    /// Key: ID. Natural key (LoadEntityByNature): ID.
    /// Delay-loaded: MsgData.
    /// </summary>
    [DataContract]
    public class ShortMessageAttachment : EntityBase
    {
        /// <summary>
        /// A new record holds all its values, so its delay-loaded fields count as loaded.
        /// </summary>
        public ShortMessageAttachment()
        {
            IsMsgDataLoaded = true;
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
        public string MessageID
        {
            get { return _MessageID; }
            set
            {
                if (!ValueEquals(_MessageID, value))
                {
                    _MessageID = value;
                    MarkChanged();
                }
            }
        }
        private string _MessageID;

        [DataMember]
        public byte[] MsgData
        {
            get { return _MsgData; }
            set
            {
                if (!ValueEquals(_MsgData, value))
                {
                    _MsgData = value;
                    // Filling in a field that was not loaded is not a change.
                    if (IsMsgDataLoaded)
                        MarkChanged();
                }
            }
        }
        private byte[] _MsgData;

        [DataMember]
        public bool IsMsgDataLoaded { get; set; }

        public ShortMessage ShortMessageRef { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public ShortMessageAttachment ShallowCopy(bool allData = false, bool preserveState = false)
        {
            ShortMessageAttachment copy = new ShortMessageAttachment();
            copy._ID = _ID;
            copy._MessageID = _MessageID;
            copy._MsgData = CloneBytes(_MsgData);
            copy.IsMsgDataLoaded = IsMsgDataLoaded;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(ShortMessageAttachment newdata)
        {
            MessageID = newdata.MessageID;
            if (newdata.IsMsgDataLoaded)
            {
                IsMsgDataLoaded = true;
                MsgData = newdata.MsgData;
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
                "MessageID = " + FormatValue(_MessageID),
                "MsgData = " + FormatValue(_MsgData)
            });
        }
    }

    [DataContract]
    public class ShortMessageAttachmentSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class ShortMessageAttachmentPage
    {
        [DataMember]
        public List<ShortMessageAttachment> Items { get; set; }

        [DataMember]
        public ShortMessageAttachment LastItem { get; set; }
    }

    [DataContract]
    public class ShortMessageAttachmentPageBlock
    {
        [DataMember]
        public ShortMessageAttachmentPage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class ShortMessageAttachmentUpdateResult
    {
        [DataMember]
        public ShortMessageAttachment UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of ShortMessageAttachment records.
    /// </summary>
    [DataContract]
    public class ShortMessageAttachmentSetConstraints
    {
        [DataMember]
        public ForeignKeyData<string> MessageIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of MessageIDWrap, in this order, so equal key values give equal
        /// keys on the client and the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(MessageIDWrap == null ? null : (object)MessageIDWrap.KeyValue);
            }
        }
    }
}
