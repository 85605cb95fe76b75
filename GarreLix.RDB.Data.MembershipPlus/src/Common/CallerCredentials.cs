using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// The credentials given to SignInService.
	/// </summary>
	[DataContract]
	public class CallerCredentials
	{
		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string Password { get; set; }
	}
}
