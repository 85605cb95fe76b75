using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Change tracking shared by all entities. Once StartAutoUpdating is true, a setter that changes
    /// a data value sets IsEntityChanged; before that nothing is marked.
    /// </summary>
    [DataContract]
    public abstract class EntityBase
    {
        public bool StartAutoUpdating { get; set; }

        public bool IsEntityChanged { get; set; }

        [DataMember]
        public bool IsPersisted { get; set; }

        protected void MarkChanged()
        {
            if (StartAutoUpdating)
                IsEntityChanged = true;
        }

        protected void CopyStateTo(EntityBase copy, bool preserveState)
        {
            copy.IsPersisted = IsPersisted;
            if (preserveState)
            {
                copy.StartAutoUpdating = StartAutoUpdating;
                copy.IsEntityChanged = IsEntityChanged;
            }
        }

        protected static bool ValueEquals<T>(T a, T b)
        {
            return EqualityComparer<T>.Default.Equals(a, b);
        }

        protected static bool ValueEquals(byte[] a, byte[] b)
        {
            if (a == null || b == null)
                return a == b;
            return a.SequenceEqual(b);
        }

        /// <summary>
        /// Compares the instants, so the same time given as Local and as UTC is equal.
        /// </summary>
        protected static bool ValueEquals(DateTime a, DateTime b)
        {
            return ToUtc(a) == ToUtc(b);
        }

        /// <summary>
        /// Unspecified is taken as UTC; Local is converted.
        /// </summary>
        protected static DateTime ToUtc(DateTime value)
        {
            switch (value.Kind)
            {
                case DateTimeKind.Local:
                    return value.ToUniversalTime();
                case DateTimeKind.Unspecified:
                    return DateTime.SpecifyKind(value, DateTimeKind.Utc);
                default:
                    return value;
            }
        }

        protected static byte[] CloneBytes(byte[] value)
        {
            return value == null ? null : (byte[])value.Clone();
        }

        /// <summary>
        /// Text of a value for ToString: null as empty, byte arrays as their length.
        /// </summary>
        protected static string FormatValue(object value)
        {
            if (value == null)
                return "";
            byte[] bytes = value as byte[];
            if (bytes != null)
                return bytes.Length + " bytes";
            if (value is DateTime)
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The CacheKey of a set of foreign-key values: each value as "length:text", a null value as
        /// "null", joined with '|'. The length prefix keeps the key unambiguous whatever the text.
        /// </summary>
        internal static string JoinKeyValues(params object[] keyValues)
        {
            return string.Join("|", keyValues.Select(v =>
            {
                if (v == null)
                    return "null";
                string text = Convert.ToString(v, CultureInfo.InvariantCulture);
                return text.Length + ":" + text;
            }));
        }
    }
}
