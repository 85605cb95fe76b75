/*
 * Exposes one WCF operation that takes a CallContext and credentials and returns a CallContext.
 */
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IMembershipPlusService2
	{
		[OperationContract]
		CallContext SignInService(CallContext cntx, CallerCredentials credentials);
	}
}
