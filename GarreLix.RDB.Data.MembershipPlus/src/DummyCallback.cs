/*
 * Empty IServiceNotificationCallback: EntityChanged notifications are received concurrently,
 * outside any synchronization context, and ignored.
 */
using System.ServiceModel;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DummyCallback : IServiceNotificationCallback
    {
        public void EntityChanged(EntitySetType SetType, int Status, string Entity)
        {}
    }
}
