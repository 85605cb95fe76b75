/*
 * Exposes application memberships of users as a WCF contract keyed by the string pair
 * _ApplicationID and _UserID. Beyond the common set, change, paging, counting and constraint
 * operations, a membership resolves its Application_ and User, lists its member callbacks as a set
 * or as entities, and offers QuerySetConstraints. Comment text and icon image are read and written
 * through their own operations. System is imported for the DateTime? in UpdateEntityIconImg. Every
 * operation takes a CallContext first.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IUserAppMemberService2
	{
		[OperationContract]
		UserAppMemberSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<UserAppMemberUpdateResult> AddOrUpdateEntities(CallContext cntx, UserAppMemberSet set, UserAppMember[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserAppMemberSet set, UserAppMember[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UserAppMemberSet set, UserAppMember[] entities);

		[OperationContract]
		UserAppMemberPageBlock NextPageBlock(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, UserAppMember prevlast);

		[OperationContract]
		IEnumerable<UserAppMember> GetPageItems(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, UserAppMember prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAppMember> QueryDatabase(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAppMember> QueryDatabaseLimited(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAppMember> ConstraintQuery(CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAppMember> ConstraintQueryLimited(CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, UserAppMember entity);

		[OperationContract]
		User MaterializeUserRef(CallContext cntx, UserAppMember entity);

		[OperationContract]
		UserAppMemberSetConstraintsColl QuerySetConstraints(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// MaterializeMemberCallbacks returns the MemberCallbackSet, and
		/// MaterializeAllMemberCallbacks returns the MemberCallback entities directly, so callers
		/// choose between the set object and the items.
		/// </summary>
		[OperationContract]
		MemberCallbackSet MaterializeMemberCallbacks(CallContext cntx, UserAppMember entity);

		[OperationContract]
		IEnumerable<MemberCallback> MaterializeAllMemberCallbacks(CallContext cntx, UserAppMember entity);

		[OperationContract]
		UserAppMember LoadEntityByKey(CallContext cntx, string _ApplicationID, string _UserID);

		[OperationContract]
		UserAppMember LoadEntityGraphRecurs(CallContext cntx, string _ApplicationID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<UserAppMember> LoadEntityByNature(CallContext cntx, string _ApplicationID, string _UserID);

		/// <summary>
		/// The comment travels on its own as a string; UpdateEntityComment sends the whole new text
		/// as data under the same two-part key.
		/// </summary>
		[OperationContract]
		string LoadEntityComment(CallContext cntx, string _ApplicationID, string _UserID);

		[OperationContract]
		void UpdateEntityComment(CallContext cntx, string _ApplicationID, string _UserID, string data);

		[OperationContract]
		byte[] LoadEntityIconImg(CallContext cntx, string _ApplicationID, string _UserID);

		/// <summary>
		/// Along with the image bytes, UpdateEntityIconImg carries _IconLastModified, which may be
		/// null, and _IconMime, so the image and its metadata arrive in one call. LoadEntityIconImg
		/// returns only the bytes.
		/// </summary>
		[OperationContract]
		void UpdateEntityIconImg(CallContext cntx, string _ApplicationID, string _UserID, DateTime? _IconLastModified, string _IconMime, byte[] data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
