/*
 * Declares the WCF service contract for the application entity set, with the same
 * CallContext-first change, query, paging and lookup operations as the announcement contract, but
 * without constraint operations. Most of its operations go from one application to related
 * entities. For each related type there is a pair: one returns the set object and the other
 * returns every entity as a sequence. Announcements reached this way lead back to their
 * application through MaterializeApplication_Ref on IAnnouncementService2.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IApplication_Service2
	{
		/// <summary>
		/// Takes a filter string and returns an Application_Set, the type the change, query and
		/// paging operations take as their set argument.
		/// </summary>
		[OperationContract]
		Application_Set GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// Returns one update result per changed application; EnqueueNewOrUpdateEntities below
		/// takes the same arguments but returns nothing to the caller.
		/// </summary>
		[OperationContract]
		ChangeOpResults<Application_UpdateResult> AddOrUpdateEntities(CallContext cntx, Application_Set set, Application_[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, Application_Set set, Application_[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, Application_Set set, Application_[] entities);

		/// <summary>
		/// Returns an Application_PageBlock, while GetPageItems, with the same parameters, returns
		/// only the items.
		/// </summary>
		[OperationContract]
		Application_PageBlock NextPageBlock(CallContext cntx, Application_Set set, QueryExpresion qexpr, Application_ prevlast);

		[OperationContract]
		IEnumerable<Application_> GetPageItems(CallContext cntx, Application_Set set, QueryExpresion qexpr, Application_ prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, Application_Set set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Application_> QueryDatabase(CallContext cntx, Application_Set set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Application_> QueryDatabaseLimited(CallContext cntx, Application_Set set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Set form of the announcement pair: it returns an AnnouncementSet, while
		/// MaterializeAllAnnouncements returns the announcements themselves.
		/// </summary>
		[OperationContract]
		AnnouncementSet MaterializeAnnouncements(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<Announcement> MaterializeAllAnnouncements(CallContext cntx, Application_ entity);

		/// <summary>
		/// Each later pair follows the same pattern, with the plain form returning the set type and
		/// the All form returning an IEnumerable of entities.
		/// </summary>
		[OperationContract]
		CommunicationSet MaterializeCommunications(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<Communication> MaterializeAllCommunications(CallContext cntx, Application_ entity);

		[OperationContract]
		EventCalendarSet MaterializeEventCalendars(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<EventCalendar> MaterializeAllEventCalendars(CallContext cntx, Application_ entity);

		[OperationContract]
		MemberNotificationSet MaterializeMemberNotifications(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<MemberNotification> MaterializeAllMemberNotifications(CallContext cntx, Application_ entity);

		[OperationContract]
		RoleSet MaterializeRoles(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<Role> MaterializeAllRoles(CallContext cntx, Application_ entity);

		[OperationContract]
		ShortMessageSet MaterializeShortMessages(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<ShortMessage> MaterializeAllShortMessages(CallContext cntx, Application_ entity);

		[OperationContract]
		SignalRHostStateSet MaterializeSignalRHostStates(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<SignalRHostState> MaterializeAllSignalRHostStates(CallContext cntx, Application_ entity);

		[OperationContract]
		SignalRMessageSet MaterializeSignalRMessages(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<SignalRMessage> MaterializeAllSignalRMessages(CallContext cntx, Application_ entity);

		[OperationContract]
		UserAppMemberSet MaterializeUserAppMembers(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<UserAppMember> MaterializeAllUserAppMembers(CallContext cntx, Application_ entity);

		/// <summary>
		/// This pair is named for app users but uses UserSet and User, the type that
		/// MaterializeUserRef on the announcement contract returns singly.
		/// </summary>
		[OperationContract]
		UserSet MaterializeAppUsers(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<User> MaterializeAllAppUsers(CallContext cntx, Application_ entity);

		[OperationContract]
		UserDetailSet MaterializeUserDetails(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<UserDetail> MaterializeAllUserDetails(CallContext cntx, Application_ entity);

		[OperationContract]
		UserGroupSet MaterializeUserGroups(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<UserGroup> MaterializeAllUserGroups(CallContext cntx, Application_ entity);

		[OperationContract]
		UserProfileSet MaterializeUserProfiles(CallContext cntx, Application_ entity);

		[OperationContract]
		IEnumerable<UserProfile> MaterializeAllUserProfiles(CallContext cntx, Application_ entity);

		[OperationContract]
		Application_ LoadEntityByKey(CallContext cntx, string _ID);

		/// <summary>
		/// Takes the root application's _ID together with set types to exclude and relations to
		/// drill into.
		/// </summary>
		[OperationContract]
		Application_ LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// Keyed by _Name, where the announcement contract's LoadEntityByNature takes _ID; both
		/// return a list.
		/// </summary>
		[OperationContract]
		List<Application_> LoadEntityByNature(CallContext cntx, string _Name);

		/// <summary>
		/// Same token helpers as the announcement contract, used to build the QueryExpresion passed
		/// to the query and paging operations.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
