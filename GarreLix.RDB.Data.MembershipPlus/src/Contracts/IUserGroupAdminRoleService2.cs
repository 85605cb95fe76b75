/*
 * Defines the WCF contract for UserGroupAdminRole records, addressed by a composite key of a
 * string _GroupID and an int _RoleID. Alongside CallContext-first writes, paged, capped and
 * constraint queries and sort/filter token helpers, MaterializeRoleRef and MaterializeUserGroupRef
 * each take one record and return a single Role or UserGroup.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// The contract name WCF publishes defaults to the interface name, so renaming
	/// IUserGroupAdminRoleService2 breaks clients bound to the old name.
	/// </summary>
	[ServiceContract]
	public interface IUserGroupAdminRoleService2
	{
		[OperationContract]
		UserGroupAdminRoleSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<UserGroupAdminRoleUpdateResult> AddOrUpdateEntities(CallContext cntx, UserGroupAdminRoleSet set, UserGroupAdminRole[] entities);

		/// <summary>
		/// This operation returns void but is not marked IsOneWay, so WCF still sends a reply and a
		/// fault raised by the service reaches the caller.
		/// </summary>
		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserGroupAdminRoleSet set, UserGroupAdminRole[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UserGroupAdminRoleSet set, UserGroupAdminRole[] entities);

		[OperationContract]
		UserGroupAdminRolePageBlock NextPageBlock(CallContext cntx, UserGroupAdminRoleSet set, QueryExpresion qexpr, UserGroupAdminRole prevlast);

		[OperationContract]
		IEnumerable<UserGroupAdminRole> GetPageItems(CallContext cntx, UserGroupAdminRoleSet set, QueryExpresion qexpr, UserGroupAdminRole prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserGroupAdminRoleSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserGroupAdminRole> QueryDatabase(CallContext cntx, UserGroupAdminRoleSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserGroupAdminRole> QueryDatabaseLimited(CallContext cntx, UserGroupAdminRoleSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, UserGroupAdminRoleSet set, UserGroupAdminRoleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserGroupAdminRoleSet set, UserGroupAdminRoleSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserGroupAdminRole> ConstraintQuery(CallContext cntx, UserGroupAdminRoleSet set, UserGroupAdminRoleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserGroupAdminRole> ConstraintQueryLimited(CallContext cntx, UserGroupAdminRoleSet set, UserGroupAdminRoleSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		Role MaterializeRoleRef(CallContext cntx, UserGroupAdminRole entity);

		[OperationContract]
		UserGroup MaterializeUserGroupRef(CallContext cntx, UserGroupAdminRole entity);

		[OperationContract]
		UserGroupAdminRoleSetConstraintsColl QuerySetConstraints(CallContext cntx, UserGroupAdminRoleSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Both key parts are required and go in this order, a string group id then an int role id.
		/// LoadEntityGraphRecurs and LoadEntityByNature take the same pair, but LoadEntityByNature
		/// returns a List.
		/// </summary>
		[OperationContract]
		UserGroupAdminRole LoadEntityByKey(CallContext cntx, string _GroupID, int _RoleID);

		[OperationContract]
		UserGroupAdminRole LoadEntityGraphRecurs(CallContext cntx, string _GroupID, int _RoleID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<UserGroupAdminRole> LoadEntityByNature(CallContext cntx, string _GroupID, int _RoleID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
