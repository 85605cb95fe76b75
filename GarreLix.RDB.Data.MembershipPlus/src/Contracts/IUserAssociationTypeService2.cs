/*
 * Exposes user association types as a WCF contract keyed by an int _ID. Along with set info,
 * change, paging, counting and plain queries, a type lists two related sets, event calendar share
 * circles and user associations, each as a set object or as entities. This contract has no
 * constraint-query operations. Every operation takes a CallContext first.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IUserAssociationTypeService2
	{
		[OperationContract]
		UserAssociationTypeSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<UserAssociationTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, UserAssociationTypeSet set, UserAssociationType[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserAssociationTypeSet set, UserAssociationType[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UserAssociationTypeSet set, UserAssociationType[] entities);

		[OperationContract]
		UserAssociationTypePageBlock NextPageBlock(CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr, UserAssociationType prevlast);

		[OperationContract]
		IEnumerable<UserAssociationType> GetPageItems(CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr, UserAssociationType prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAssociationType> QueryDatabase(CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr);

		/// <summary>
		/// Adds an int maxRecords to the same set and query expression that QueryDatabase takes.
		/// </summary>
		[OperationContract]
		IEnumerable<UserAssociationType> QueryDatabaseLimited(CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		EventCalendarShareCircleSet MaterializeEventCalendarShareCircles(CallContext cntx, UserAssociationType entity);

		[OperationContract]
		IEnumerable<EventCalendarShareCircle> MaterializeAllEventCalendarShareCircles(CallContext cntx, UserAssociationType entity);

		[OperationContract]
		UserAssociationSet MaterializeUserAssociations(CallContext cntx, UserAssociationType entity);

		[OperationContract]
		IEnumerable<UserAssociation> MaterializeAllUserAssociations(CallContext cntx, UserAssociationType entity);

		[OperationContract]
		UserAssociationType LoadEntityByKey(CallContext cntx, int _ID);

		[OperationContract]
		UserAssociationType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Takes the same int _ID as LoadEntityByKey but returns a List, so callers must handle
		/// zero, one or several results rather than a single entity.
		/// </summary>
		[OperationContract]
		List<UserAssociationType> LoadEntityByNature(CallContext cntx, int _ID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
