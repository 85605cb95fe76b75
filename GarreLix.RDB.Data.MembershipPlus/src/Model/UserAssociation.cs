using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// An association of one user with another, of one association type.
    /// Key: FromUserID, ToUserID, TypeID. Natural key (LoadEntityByNature): FromUserID, ToUserID, TypeID.
    /// Delay-loaded: AssocMemo.
    /// </summary>
    [DataContract]
    public class UserAssociation : EntityBase
    {
        /// <summary>
        /// A new record holds all its values, so its delay-loaded fields count as loaded.
        /// </summary>
        public UserAssociation()
        {
            IsAssocMemoLoaded = true;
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
        public string AssocMemo
        {
            get { return _AssocMemo; }
            set
            {
                if (!ValueEquals(_AssocMemo, value))
                {
                    _AssocMemo = value;
                    // Filling in a field that was not loaded is not a change.
                    if (IsAssocMemoLoaded)
                        MarkChanged();
                }
            }
        }
        private string _AssocMemo;

        [DataMember]
        public bool IsAssocMemoLoaded { get; set; }

        public UserAssociationType UserAssociationTypeRef { get; set; }
        public User User_FromUserID { get; set; }
        public User User_ToUserID { get; set; }

        /// <summary>
        /// A new record with the same data values and loaded flags (byte arrays cloned), without
        /// the navigation references. allData is accepted for the callers; all data is always
        /// copied. preserveState also copies StartAutoUpdating and IsEntityChanged.
        /// </summary>
        public UserAssociation ShallowCopy(bool allData = false, bool preserveState = false)
        {
            UserAssociation copy = new UserAssociation();
            copy._FromUserID = _FromUserID;
            copy._ToUserID = _ToUserID;
            copy._TypeID = _TypeID;
            copy._AssocMemo = _AssocMemo;
            copy.IsAssocMemoLoaded = IsAssocMemoLoaded;
            CopyStateTo(copy, preserveState);
            return copy;
        }

        /// <summary>
        /// Takes over newdata's values outside the key and the natural key through the setters, so
        /// only a real difference marks this record changed. A delay-loaded value is taken only
        /// when newdata has it loaded.
        /// </summary>
        public void UpdateChanges(UserAssociation newdata)
        {
            if (newdata.IsAssocMemoLoaded)
            {
                IsAssocMemoLoaded = true;
                AssocMemo = newdata.AssocMemo;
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
                "TypeID = " + FormatValue(_TypeID),
                "AssocMemo = " + FormatValue(_AssocMemo)
            });
        }
    }

    [DataContract]
    public class UserAssociationSet
    {
        [DataMember]
        public int PageSize_ { get; set; }

        [DataMember]
        public int PageBlockSize { get; set; }

        [DataMember]
        public long EntityCount { get; set; }
    }

    [DataContract]
    public class UserAssociationPage
    {
        [DataMember]
        public List<UserAssociation> Items { get; set; }

        [DataMember]
        public UserAssociation LastItem { get; set; }
    }

    [DataContract]
    public class UserAssociationPageBlock
    {
        [DataMember]
        public UserAssociationPage[] Pages { get; set; }

        [DataMember]
        public bool IsLastBlock { get; set; }

        [DataMember]
        public int BlockCount { get; set; }
    }

    [DataContract]
    public class UserAssociationUpdateResult
    {
        [DataMember]
        public UserAssociation UpdatedItem { get; set; }
    }

    /// <summary>
    /// One combination of foreign-key values of UserAssociation records.
    /// </summary>
    [DataContract]
    public class UserAssociationSetConstraints
    {
        [DataMember]
        public ForeignKeyData<string> FromUserIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<string> ToUserIDWrap { get; set; }

        [DataMember]
        public ForeignKeyData<int> TypeIDWrap { get; set; }

        [DataMember]
        public long ItemCount { get; set; }

        /// <summary>
        /// Built from the key values of FromUserIDWrap, ToUserIDWrap, TypeIDWrap, in this order, so
        /// equal key values give equal keys on the client and the service.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return EntityBase.JoinKeyValues(
                    FromUserIDWrap == null ? null : (object)FromUserIDWrap.KeyValue,
                    ToUserIDWrap == null ? null : (object)ToUserIDWrap.KeyValue,
                    TypeIDWrap == null ? null : (object)TypeIDWrap.KeyValue);
            }
        }
    }

    [DataContract]
    public class UserAssociationSetConstraintsColl
    {
        [DataMember]
        public UserAssociationSetConstraints[] AvailableOnes { get; set; }

        /// <summary>
        /// Null on the last page.
        /// </summary>
        [DataMember]
        public string NextPageId { get; set; }

        [DataMember]
        public long AllCounts { get; set; }
    }
}
