/*
 * Declares the WCF service contract for the announcement entity set, and every operation takes a
 * CallContext as its first argument. The QueryExpresion of sort and filter tokens passed to the
 * count, query and paging operations can be built token by token with GetNextSorterOps and
 * GetNextFilterOps. The constraint operations add a set of constraints to a query. The Materialize
 * operations go from one announcement to a single related application, user group or user.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IAnnouncementService2
	{
		/// <summary>
		/// Takes a filter string and returns the AnnouncementSet that the change, query and paging
		/// operations take as their set argument.
		/// </summary>
		[OperationContract]
		AnnouncementSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// Returns one update result per changed entity, while EnqueueNewOrUpdateEntities takes the
		/// same arguments and returns nothing.
		/// </summary>
		[OperationContract]
		ChangeOpResults<AnnouncementUpdateResult> AddOrUpdateEntities(CallContext cntx, AnnouncementSet set, Announcement[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, AnnouncementSet set, Announcement[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, AnnouncementSet set, Announcement[] entities);

		/// <summary>
		/// Has the same parameters as GetPageItems, but returns an AnnouncementPageBlock where
		/// GetPageItems returns only a sequence of items.
		/// </summary>
		[OperationContract]
		AnnouncementPageBlock NextPageBlock(CallContext cntx, AnnouncementSet set, QueryExpresion qexpr, Announcement prevlast);

		[OperationContract]
		IEnumerable<Announcement> GetPageItems(CallContext cntx, AnnouncementSet set, QueryExpresion qexpr, Announcement prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, AnnouncementSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Announcement> QueryDatabase(CallContext cntx, AnnouncementSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Announcement> QueryDatabaseLimited(CallContext cntx, AnnouncementSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, AnnouncementSet set, AnnouncementSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// Takes an array of constraint sets and returns ConstraintsPtr entries, each giving the
		/// index of a constraint set in cnstSets and its matching item count.
		/// </summary>
		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, AnnouncementSet set, AnnouncementSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Announcement> ConstraintQuery(CallContext cntx, AnnouncementSet set, AnnouncementSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Announcement> ConstraintQueryLimited(CallContext cntx, AnnouncementSet set, AnnouncementSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Each of the three Materialize operations takes one announcement and returns a single
		/// related entity, not a set.
		/// </summary>
		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, Announcement entity);

		[OperationContract]
		UserGroup MaterializeUserGroupRef(CallContext cntx, Announcement entity);

		[OperationContract]
		User MaterializeUserRef(CallContext cntx, Announcement entity);

		[OperationContract]
		AnnouncementSetConstraintsColl QuerySetConstraints(CallContext cntx, AnnouncementSet set, QueryExpresion qexpr, int max, string nextId);

		[OperationContract]
		Announcement LoadEntityByKey(CallContext cntx, string _ID);

		/// <summary>
		/// Unlike LoadEntityByKey, this also takes an array of set types to exclude and an array of
		/// relations named futherDrillSets.
		/// </summary>
		[OperationContract]
		Announcement LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Takes the same _ID key as LoadEntityByKey but returns a list instead of a single entity.
		/// </summary>
		[OperationContract]
		List<Announcement> LoadEntityByNature(CallContext cntx, string _ID);

		[OperationContract]
		string LoadEntityDescription(CallContext cntx, string _ID);

		[OperationContract]
		void UpdateEntityDescription(CallContext cntx, string _ID, string data);

		/// <summary>
		/// GetNextSorterOps receives only the sort tokens so far, while GetNextFilterOps receives
		/// the whole expression plus a token string; both return TokenOptions.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
