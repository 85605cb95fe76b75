using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// The membership of a user in an application.
    /// Key: ApplicationID, UserID. Natural key (LoadEntityByNature): ApplicationID, UserID.
    /// Delay-loaded: Comment, IconImg.
    /// </summary>
    [DataContract]
    public class UserAppMember : EntityBase
    {
        /// <summary>
        /// A new record holds all its values, so its delay-loaded fields count as loaded.
        /// </summary>
        public UserAppMember()
        {
            IsCommentLoaded = true;
            IsIconImgLoaded = true;
        }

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
        public string Comment
        {
            get { return _Comment; }
            set
            {
                if (!ValueEquals(_Comment, value))
                {
                    _Comment = value;
                    // Filling in a field that was not loaded is not a change.
                    if (IsCommentLoaded)
                        MarkChanged();
                }
            }
        }
        private string _Comment;

        [DataMember]
        public bool IsCommentLoaded { get; set; }

        [DataMember]
        public byte[] IconImg
        {
            get { return _IconImg; }
            set
            {
                if (!ValueEquals(_IconImg, value))
                {
                    _IconImg = value;
                    // Filling in a field that was not loaded is not a change.
                    if (IsIconImgLoaded)
                        MarkChanged();
                }
            }
        }
        private byte[] _IconImg;

        [DataMember]
        public bool IsIconImgLoaded { get; set; }

        public Application_ Application_Ref { get; set; }
        public User UserRef { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public UserAppMember ShallowCopy(bool allData = false, bool preserveState = false)
        {
            UserAppMember copy = new UserAppMember();
            copy._ApplicationID = _ApplicationID;
            copy._UserID = _UserID;
            copy._Comment = _Comment;
            copy._IconImg = CloneBytes(_IconImg);
            copy.IsCommentLoaded = IsCommentLoaded;
            copy.IsIconImgLoaded = IsIconImgLoaded;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(UserAppMember newdata)
        {
            if (newdata.IsCommentLoaded)
            {
                IsCommentLoaded = true;
                Comment = newdata.Comment;
            }
            if (newdata.IsIconImgLoaded)
            {
                IsIconImgLoaded = true;
                IconImg = newdata.IconImg;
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
                "ApplicationID = " + FormatValue(_ApplicationID),
                "UserID = " + FormatValue(_UserID),
                "Comment = " + FormatValue(_Comment),
                "IconImg = " + FormatValue(_IconImg)
            });
        }
    }

    [DataContract]
    public class UserAppMemberSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class UserAppMemberPage
    {
        [DataMember]
        public List<UserAppMember> Items { get; set; }

        [DataMember]
        public UserAppMember LastItem { get; set; }
    }

    [DataContract]
    public class UserAppMemberPageBlock
    {
        [DataMember]
        public UserAppMemberPage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class UserAppMemberUpdateResult
    {
        [DataMember]
        public UserAppMember UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of UserAppMember records.
    /// </summary>
    [DataContract]
    public class UserAppMemberSetConstraints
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
    public class UserAppMemberSetConstraintsColl
    {
        [DataMember]
        public UserAppMemberSetConstraints[] AvailableOnes { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public long AllCounts { get; set; }
    }
}
