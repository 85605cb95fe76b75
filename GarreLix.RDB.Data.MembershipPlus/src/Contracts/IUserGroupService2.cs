/*
 * Defines the WCF contract for UserGroup records, covering add-or-update, paging, counts,
 * constraint queries and many Materialize operations for a given UserGroup. The Materialize
 * operations that return one entity yield an Application_, a UserGroup or a UserGroupType, and the
 * rest return set objects. None of them has a MaterializeAll counterpart returning the items
 * themselves.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IUserGroupService2
	{
		[OperationContract]
		ChangeOpResults<UserGroupUpdateResult> AddOrUpdateEntities(CallContext cntx, UserGroupSet set, UserGroup[] entities);

		[OperationContract]
		UserGroupPageBlock NextPageBlock(CallContext cntx, UserGroupSet set, QueryExpresion qexpr, UserGroup prevlast);

		[OperationContract]
		IEnumerable<UserGroup> GetPageItems(CallContext cntx, UserGroupSet set, QueryExpresion qexpr, UserGroup prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserGroupSet set, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserGroupSet set, UserGroupSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserGroup> ConstraintQuery(CallContext cntx, UserGroupSet set, UserGroupSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, UserGroup entity);

		/// <summary>
		/// MaterializeUpperRef takes and returns a UserGroup, so calls can be chained to climb
		/// several levels, at one round trip per level.
		/// </summary>
		[OperationContract]
		UserGroup MaterializeUpperRef(CallContext cntx, UserGroup entity);

		[OperationContract]
		UserGroupType MaterializeUserGroupTypeRef(CallContext cntx, UserGroup entity);

		[OperationContract]
		UserGroupSetConstraintsColl QuerySetConstraints(CallContext cntx, UserGroupSet set, QueryExpresion qexpr, int max, string nextId);

		[OperationContract]
		AnnouncementSet MaterializeAnnouncements(CallContext cntx, UserGroup entity);

		[OperationContract]
		EventCalendarSet MaterializeEventCalendars(CallContext cntx, UserGroup entity);

		[OperationContract]
		ShortMessageSet MaterializeShortMessages(CallContext cntx, UserGroup entity);

		[OperationContract]
		UserGroupAdminRoleSet MaterializeUserGroupAdminRoles(CallContext cntx, UserGroup entity);

		[OperationContract]
		UserGroupMemberSet MaterializeUserGroupMembers(CallContext cntx, UserGroup entity);

		[OperationContract]
		UserGroupSet MaterializeUserGroups(CallContext cntx, UserGroup entity);

		[OperationContract]
		List<UserGroup> LoadEntityByNature(CallContext cntx, string _ID);

		/// <summary>
		/// The group description is read here by _ID, but this contract has no matching update
		/// operation.
		/// </summary>
		[OperationContract]
		string LoadEntityGroupDescription(CallContext cntx, string _ID);
	}
}
