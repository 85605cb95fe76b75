/*
 * Defines the WCF contract for UsersRoleHistory records, keyed by a single int _ID. It has write,
 * paging, query, constraint and token-option operations, and resolves the Role and two User
 * references of a record. System is imported for the DateTime parameter of LoadEntityByNature.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IUsersRoleHistoryService2
	{
		[OperationContract]
		UsersRoleHistorySet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<UsersRoleHistoryUpdateResult> AddOrUpdateEntities(CallContext cntx, UsersRoleHistorySet set, UsersRoleHistory[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UsersRoleHistorySet set, UsersRoleHistory[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UsersRoleHistorySet set, UsersRoleHistory[] entities);

		[OperationContract]
		UsersRoleHistoryPageBlock NextPageBlock(CallContext cntx, UsersRoleHistorySet set, QueryExpresion qexpr, UsersRoleHistory prevlast);

		[OperationContract]
		IEnumerable<UsersRoleHistory> GetPageItems(CallContext cntx, UsersRoleHistorySet set, QueryExpresion qexpr, UsersRoleHistory prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UsersRoleHistorySet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UsersRoleHistory> QueryDatabase(CallContext cntx, UsersRoleHistorySet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UsersRoleHistory> QueryDatabaseLimited(CallContext cntx, UsersRoleHistorySet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, UsersRoleHistorySet set, UsersRoleHistorySetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// ConstraintsFindMatches sends an array of constraint sets with a single qexpr and returns
		/// an array of ConstraintsPtr, so several constraint sets travel in one call.
		/// </summary>
		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UsersRoleHistorySet set, UsersRoleHistorySetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UsersRoleHistory> ConstraintQuery(CallContext cntx, UsersRoleHistorySet set, UsersRoleHistorySetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UsersRoleHistory> ConstraintQueryLimited(CallContext cntx, UsersRoleHistorySet set, UsersRoleHistorySetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		Role MaterializeRoleRef(CallContext cntx, UsersRoleHistory entity);

		[OperationContract]
		User MaterializeUser_UserID(CallContext cntx, UsersRoleHistory entity);

		/// <summary>
		/// MaterializeUser_UserID and MaterializeUser_OperatorID both return a User for the same
		/// history record, told apart only by suffix.
		/// </summary>
		[OperationContract]
		User MaterializeUser_OperatorID(CallContext cntx, UsersRoleHistory entity);

		[OperationContract]
		UsersRoleHistorySetConstraintsColl QuerySetConstraints(CallContext cntx, UsersRoleHistorySet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Unlike UsersInRole, this record is keyed by its own int _ID. The role and user pair
		/// appears only as lookup arguments in LoadEntityByNature.
		/// </summary>
		[OperationContract]
		UsersRoleHistory LoadEntityByKey(CallContext cntx, int _ID);

		[OperationContract]
		UsersRoleHistory LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// The DateTime here is not nullable, so a caller must supply a change date along with
		/// _RoleID and _UserID, and the result is a List.
		/// </summary>
		[OperationContract]
		List<UsersRoleHistory> LoadEntityByNature(CallContext cntx, DateTime _ChangeDate, int _RoleID, string _UserID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
