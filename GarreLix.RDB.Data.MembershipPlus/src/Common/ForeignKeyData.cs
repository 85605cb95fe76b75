using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// The value of one foreign key of a set constraint.
	/// </summary>
	[DataContract]
	public class ForeignKeyData<T>
	{
		[DataMember]
		public T KeyValue { get; set; }

		public override string ToString()
		{
			return KeyValue == null ? "" : KeyValue.ToString();
		}
	}
}
