/*
 * Defines the WCF service contract for Role entities keyed by an int _ID, where a Role can refer
 * to another Role. Besides the shared write, paging, count and constraint-query operations, it
 * follows a role to its Application_ and upper Role. It also follows a role to the Roles that
 * refer back to it and to the UserGroupAdminRole, UsersInRole and UsersRoleHistory rows tied to
 * it. Tree walks use EntityAbs<Role> nodes, and the description text has its own load and update
 * pair.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IRoleService2
	{
		[OperationContract]
		RoleSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<RoleUpdateResult> AddOrUpdateEntities(CallContext cntx, RoleSet set, Role[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, RoleSet set, Role[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, RoleSet set, Role[] entities);

		[OperationContract]
		RolePageBlock NextPageBlock(CallContext cntx, RoleSet set, QueryExpresion qexpr, Role prevlast);

		[OperationContract]
		IEnumerable<Role> GetPageItems(CallContext cntx, RoleSet set, QueryExpresion qexpr, Role prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, RoleSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Role> QueryDatabase(CallContext cntx, RoleSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Role> QueryDatabaseLimited(CallContext cntx, RoleSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, RoleSet set, RoleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, RoleSet set, RoleSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Role> ConstraintQuery(CallContext cntx, RoleSet set, RoleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Role> ConstraintQueryLimited(CallContext cntx, RoleSet set, RoleSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, Role entity);

		/// <summary>
		/// MaterializeUpperRef goes from a Role to a Role, and MaterializeRoles below returns a
		/// RoleSet for a Role. The same entity type is at both ends of this relation.
		/// </summary>
		[OperationContract]
		Role MaterializeUpperRef(CallContext cntx, Role entity);

		[OperationContract]
		RoleSetConstraintsColl QuerySetConstraints(CallContext cntx, RoleSet set, QueryExpresion qexpr, int max, string nextId);

		[OperationContract]
		RoleSet MaterializeRoles(CallContext cntx, Role entity);

		[OperationContract]
		IEnumerable<Role> MaterializeAllRoles(CallContext cntx, Role entity);

		[OperationContract]
		UserGroupAdminRoleSet MaterializeUserGroupAdminRoles(CallContext cntx, Role entity);

		[OperationContract]
		IEnumerable<UserGroupAdminRole> MaterializeAllUserGroupAdminRoles(CallContext cntx, Role entity);

		[OperationContract]
		UsersInRoleSet MaterializeUsersInRoles(CallContext cntx, Role entity);

		[OperationContract]
		IEnumerable<UsersInRole> MaterializeAllUsersInRoles(CallContext cntx, Role entity);

		[OperationContract]
		UsersRoleHistorySet MaterializeUsersRoleHistorys(CallContext cntx, Role entity);

		[OperationContract]
		IEnumerable<UsersRoleHistory> MaterializeAllUsersRoleHistorys(CallContext cntx, Role entity);

		[OperationContract]
		Role LoadEntityByKey(CallContext cntx, int _ID);

		[OperationContract]
		Role LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Unlike LoadEntityByKey, this takes a name, an application id and _ParentID. _ParentID is
		/// an int?, so callers can pass null for it.
		/// </summary>
		[OperationContract]
		List<Role> LoadEntityByNature(CallContext cntx, string _RoleName, string _ApplicationID, int? _ParentID);

		/// <summary>
		/// LoadEntitySetRoots needs no node argument, while LoadEntityParent and LoadEntityChildren
		/// each take an EntityAbs&lt;Role&gt; node. A client can start from the first and walk the
		/// tree with the other two.
		/// </summary>
		[OperationContract]
		IEnumerable<EntityAbs<Role>> LoadEntitySetRoots(CallContext cntx);

		[OperationContract]
		EntityAbs<Role> LoadEntityParent(CallContext cntx, EntityAbs<Role> node);

		[OperationContract]
		IEnumerable<EntityAbs<Role>> LoadEntityChildren(CallContext cntx, EntityAbs<Role> node);

		[OperationContract]
		EntityAbs<Role> LoadEntityFullHierarchyRecurs(CallContext cntx, Role entity);

		/// <summary>
		/// LoadEntityHierarchyRecurs takes two int depths, uplev and lowlev, while
		/// LoadEntityFullHierarchyRecurs takes no depth at all.
		/// </summary>
		[OperationContract]
		EntityAbs<Role> LoadEntityHierarchyRecurs(CallContext cntx, Role entity, int uplev, int lowlev);

		/// <summary>
		/// The description pair is keyed by int _ID, matching LoadEntityByKey rather than
		/// LoadEntityByNature.
		/// </summary>
		[OperationContract]
		string LoadEntityDescription(CallContext cntx, int _ID);

		[OperationContract]
		void UpdateEntityDescription(CallContext cntx, int _ID, string data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
