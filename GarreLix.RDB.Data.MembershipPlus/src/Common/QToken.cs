using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// One token of a query expression.
	/// </summary>
	[DataContract]
	public class QToken
	{
		[DataMember]
		public string TkName { get; set; }

		public class RNumber
		{
		}
	}
}
