/*
 * Data contract with no members, returned by each DeleteEntities operation.
 */
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[DataContract]
	public class OperationResults
	{
	}
}
