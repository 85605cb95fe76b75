using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// A query: the sort tokens and the filter tokens.
	/// </summary>
	[DataContract]
	public class QueryExpresion
	{
		[DataMember]
		public List<QToken> OrderTks { get; set; }

		[DataMember]
		public List<QToken> FilterTks { get; set; }
	}
}
