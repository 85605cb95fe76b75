using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// The context passed as the first argument of every service operation; SignInService returns it.
	/// </summary>
	[DataContract]
	public class CallContext
	{
		[DataMember]
		public bool UpdateSyncTimeStamp { get; set; }
	}
}
