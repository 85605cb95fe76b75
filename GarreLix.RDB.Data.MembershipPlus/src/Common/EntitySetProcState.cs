namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// The processing state of an entity set.
	/// </summary>
	public enum EntitySetProcState
	{
		Unknown,
		Idle,
		Processing,
		Done,
		Partial,
		Fault
	}
}
