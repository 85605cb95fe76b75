/*
 * Defines the WCF contract for UsersInRole records, keyed by an int _RoleID together with a string
 * _UserID. It carries write, paging, query, constraint and token-option operations, and resolves a
 * record's Role and two User references.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IUsersInRoleService2
	{
		[OperationContract]
		UsersInRoleSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<UsersInRoleUpdateResult> AddOrUpdateEntities(CallContext cntx, UsersInRoleSet set, UsersInRole[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UsersInRoleSet set, UsersInRole[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UsersInRoleSet set, UsersInRole[] entities);

		[OperationContract]
		UsersInRolePageBlock NextPageBlock(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, UsersInRole prevlast);

		[OperationContract]
		IEnumerable<UsersInRole> GetPageItems(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, UsersInRole prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UsersInRole> QueryDatabase(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UsersInRole> QueryDatabaseLimited(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UsersInRole> ConstraintQuery(CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// ConstraintQueryLimited adds an int maxRecords to the ConstraintQuery arguments, with no
		/// bound set by the contract.
		/// </summary>
		[OperationContract]
		IEnumerable<UsersInRole> ConstraintQueryLimited(CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		Role MaterializeRoleRef(CallContext cntx, UsersInRole entity);

		/// <summary>
		/// Two operations return a User for one UsersInRole: MaterializeUser_UserID and
		/// MaterializeUser_AdminID. Only the suffix, not the return type, tells them apart.
		/// </summary>
		[OperationContract]
		User MaterializeUser_UserID(CallContext cntx, UsersInRole entity);

		[OperationContract]
		User MaterializeUser_AdminID(CallContext cntx, UsersInRole entity);

		[OperationContract]
		UsersInRoleSetConstraintsColl QuerySetConstraints(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// The key is int _RoleID first and string _UserID second, the reverse of
		/// UserGroupAdminRole's string-then-int order. LoadEntityGraphRecurs and LoadEntityByNature
		/// take the same pair in the same order.
		/// </summary>
		[OperationContract]
		UsersInRole LoadEntityByKey(CallContext cntx, int _RoleID, string _UserID);

		[OperationContract]
		UsersInRole LoadEntityGraphRecurs(CallContext cntx, int _RoleID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<UsersInRole> LoadEntityByNature(CallContext cntx, int _RoleID, string _UserID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
