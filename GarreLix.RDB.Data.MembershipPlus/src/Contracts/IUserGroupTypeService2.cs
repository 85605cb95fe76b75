/*
 * Defines the WCF contract for UserGroupType records, keyed by an int _ID. It offers set-based
 * writes, paging, counts, full and capped queries, and access to the UserGroups of a type, but no
 * constraint operations or QuerySetConstraints.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IUserGroupTypeService2
	{
		[OperationContract]
		UserGroupTypeSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<UserGroupTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, UserGroupTypeSet set, UserGroupType[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserGroupTypeSet set, UserGroupType[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UserGroupTypeSet set, UserGroupType[] entities);

		[OperationContract]
		UserGroupTypePageBlock NextPageBlock(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr, UserGroupType prevlast);

		[OperationContract]
		IEnumerable<UserGroupType> GetPageItems(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr, UserGroupType prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserGroupType> QueryDatabase(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserGroupType> QueryDatabaseLimited(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// The two UserGroup operations differ in shape. MaterializeUserGroups returns a
		/// UserGroupSet object, while MaterializeAllUserGroups returns UserGroup entities that WCF
		/// serializes as a collection in the reply.
		/// </summary>
		[OperationContract]
		UserGroupSet MaterializeUserGroups(CallContext cntx, UserGroupType entity);

		[OperationContract]
		IEnumerable<UserGroup> MaterializeAllUserGroups(CallContext cntx, UserGroupType entity);

		[OperationContract]
		UserGroupType LoadEntityByKey(CallContext cntx, int _ID);

		[OperationContract]
		UserGroupType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// This takes the same int _ID as LoadEntityByKey, yet returns a List rather than a single
		/// entity.
		/// </summary>
		[OperationContract]
		List<UserGroupType> LoadEntityByNature(CallContext cntx, int _ID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
