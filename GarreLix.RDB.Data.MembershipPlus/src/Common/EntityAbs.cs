using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// A node of an entity hierarchy: the entity and its child nodes.
	/// </summary>
	[DataContract]
	public class EntityAbs<T>
	{
		[DataMember]
		public T DataBehind { get; set; }

		[DataMember]
		public List<EntityAbs<T>> ChildEntities { get; set; }
	}
}
