using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// An invitation from one user to another to associate.
    /// Key: FromUserID, ToUserID. Natural key (LoadEntityByNature): FromUserID, ToUserID.
    /// Delay-loaded: InvitationMessage.
    /// </summary>
    [DataContract]
    public class UserAssocInvitation : EntityBase
    {
        /// <summary>
        /// A new record holds all its values, so its delay-loaded fields count as loaded.
        /// </summary>
        public UserAssocInvitation()
        {
            IsInvitationMessageLoaded = true;
        }

        [DataMember]
        public string FromUserID
        {
            get { return _FromUserID; }
            set
            {
                if (!ValueEquals(_FromUserID, value))
                {
                    _FromUserID = value;
                    MarkChanged();
                }
            }
        }
        private string _FromUserID;

        [DataMember]
        public string ToUserID
        {
            get { return _ToUserID; }
            set
            {
                if (!ValueEquals(_ToUserID, value))
                {
                    _ToUserID = value;
                    MarkChanged();
                }
            }
        }
        private string _ToUserID;

        [DataMember]
        public string InvitationMessage
        {
            get { return _InvitationMessage; }
            set
            {
                if (!ValueEquals(_InvitationMessage, value))
                {
                    _InvitationMessage = value;
                    // Filling in a field that was not loaded is not a change.
                    if (IsInvitationMessageLoaded)
                        MarkChanged();
                }
            }
        }
        private string _InvitationMessage;

        [DataMember]
        public bool IsInvitationMessageLoaded { get; set; }

        public User User_FromUserID { get; set; }
        public User User_ToUserID { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public UserAssocInvitation ShallowCopy(bool allData = false, bool preserveState = false)
        {
            UserAssocInvitation copy = new UserAssocInvitation();
            copy._FromUserID = _FromUserID;
            copy._ToUserID = _ToUserID;
            copy._InvitationMessage = _InvitationMessage;
            copy.IsInvitationMessageLoaded = IsInvitationMessageLoaded;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(UserAssocInvitation newdata)
        {
            if (newdata.IsInvitationMessageLoaded)
            {
                IsInvitationMessageLoaded = true;
                InvitationMessage = newdata.InvitationMessage;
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
                "FromUserID = " + FormatValue(_FromUserID),
                "ToUserID = " + FormatValue(_ToUserID),
                "InvitationMessage = " + FormatValue(_InvitationMessage)
            });
        }
    }

    [DataContract]
    public class UserAssocInvitationSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class UserAssocInvitationPage
    {
        [DataMember]
        public List<UserAssocInvitation> Items { get; set; }

        [DataMember]
        public UserAssocInvitation LastItem { get; set; }
    }

    [DataContract]
    public class UserAssocInvitationPageBlock
    {
        [DataMember]
        public UserAssocInvitationPage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class UserAssocInvitationUpdateResult
    {
        [DataMember]
        public UserAssocInvitation UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of UserAssocInvitation records.
    /// </summary>
    [DataContract]
    public class UserAssocInvitationSetConstraints
    {
        [DataMember]
        public ForeignKeyData<string> FromUserIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> ToUserIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of FromUserIDWrap, ToUserIDWrap, in this order, so equal key
        /// values give equal keys on the client and the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(
                    FromUserIDWrap == null ? null : (object)FromUserIDWrap.KeyValue,
                    ToUserIDWrap == null ? null : (object)ToUserIDWrap.KeyValue);
            }
        }
    }

    [DataContract]
    public class UserAssocInvitationSetConstraintsColl
    {
        [DataMember]
        public UserAssocInvitationSetConstraints[] AvailableOnes { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public long AllCounts { get; set; }
    }
}
