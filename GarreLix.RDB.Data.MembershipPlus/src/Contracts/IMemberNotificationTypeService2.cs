/*
 * Defines the WCF service contract for MemberNotificationType entities keyed by an int _ID. It has
 * the shared write, paging, count and query operations but no constraint queries. Its one relation
 * runs inward to the MemberNotifications of a type, the reverse of
 * MaterializeMemberNotificationTypeRef in IMemberNotificationService2.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IMemberNotificationTypeService2
	{
		[OperationContract]
		MemberNotificationTypeSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<MemberNotificationTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, MemberNotificationTypeSet set, MemberNotificationType[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, MemberNotificationTypeSet set, MemberNotificationType[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, MemberNotificationTypeSet set, MemberNotificationType[] entities);

		[OperationContract]
		MemberNotificationTypePageBlock NextPageBlock(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr, MemberNotificationType prevlast);

		[OperationContract]
		IEnumerable<MemberNotificationType> GetPageItems(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr, MemberNotificationType prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberNotificationType> QueryDatabase(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberNotificationType> QueryDatabaseLimited(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// MaterializeMemberNotifications wraps the related notifications in a
		/// MemberNotificationSet, while MaterializeAllMemberNotifications returns them as a plain
		/// IEnumerable.
		/// </summary>
		[OperationContract]
		MemberNotificationSet MaterializeMemberNotifications(CallContext cntx, MemberNotificationType entity);

		[OperationContract]
		IEnumerable<MemberNotification> MaterializeAllMemberNotifications(CallContext cntx, MemberNotificationType entity);

		[OperationContract]
		MemberNotificationType LoadEntityByKey(CallContext cntx, int _ID);

		/// <summary>
		/// The int key here differs from the string _ID used by MemberNotification, so a
		/// notification id cannot be passed where a type id is expected.
		/// </summary>
		[OperationContract]
		MemberNotificationType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<MemberNotificationType> LoadEntityByNature(CallContext cntx, int _ID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// GetNextFilterOps takes the current QueryExpresion and a token string, and
		/// GetNextSorterOps takes a list of QTokens. Both return TokenOptions.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
