using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// A match of ConstraintsFindMatches: the index of the constraints in the array sent and
	/// the number of items matching them.
	/// </summary>
	[DataContract]
	public class ConstraintsPtr
	{
		[DataMember]
		public int FkeysIndex { get; set; }

		[DataMember]
		public long ItemCount { get; set; }
	}
}
