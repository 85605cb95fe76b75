/*
 * Defines a reduced WCF contract for UserGroupMember records. It covers add-or-update, paging,
 * counting, constraint matching and querying, resolving the related UserGroup and User, and
 * listing records by _UserGroupID and _UserID. It has no delete, enqueue, key-load or token-option
 * operations, so clients needing those cannot get them through this interface.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IUserGroupMemberService2
	{
		[OperationContract]
		ChangeOpResults<UserGroupMemberUpdateResult> AddOrUpdateEntities(CallContext cntx, UserGroupMemberSet set, UserGroupMember[] entities);

		[OperationContract]
		UserGroupMemberPageBlock NextPageBlock(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr, UserGroupMember prevlast);

		[OperationContract]
		IEnumerable<UserGroupMember> GetPageItems(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr, UserGroupMember prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserGroupMemberSet set, UserGroupMemberSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserGroupMember> ConstraintQuery(CallContext cntx, UserGroupMemberSet set, UserGroupMemberSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		UserGroup MaterializeUserGroupRef(CallContext cntx, UserGroupMember entity);

		[OperationContract]
		User MaterializeUserRef(CallContext cntx, UserGroupMember entity);

		[OperationContract]
		UserGroupMemberSetConstraintsColl QuerySetConstraints(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// With no LoadEntityByKey in this contract, this id pair is the direct lookup, and its
		/// List result can hold zero or several records.
		/// </summary>
		[OperationContract]
		List<UserGroupMember> LoadEntityByNature(CallContext cntx, string _UserGroupID, string _UserID);
	}
}
