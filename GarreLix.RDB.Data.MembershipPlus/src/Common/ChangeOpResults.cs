using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// The result of AddOrUpdateEntities: one update result per changed entity.
	/// </summary>
	[DataContract]
	public class ChangeOpResults<T>
	{
		[DataMember]
		public List<T> ChangedEntities { get; set; }
	}
}
