/*
 * Generic class with no members and no data contract attribute.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
	public class ConcurrentUpdateConflicts<T>
	{
	}
}
