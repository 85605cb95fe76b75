using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// The callback contract through which a service reports entity changes.
	/// </summary>
	public interface IServiceNotificationCallback
	{
		[OperationContract(IsOneWay = true)]
		void EntityChanged(EntitySetType SetType, int Status, string Entity);
	}
}
