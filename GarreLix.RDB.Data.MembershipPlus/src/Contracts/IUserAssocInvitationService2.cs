/*
 * Exposes user association invitations as a WCF contract keyed by the string pair _FromUserID and
 * _ToUserID. It has the common set, change, paging, counting and constraint operations,
 * QuerySetConstraints, User lookups for each end of an invitation, and a separate string channel
 * for InvitationMessage. Every operation takes a CallContext first.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IUserAssocInvitationService2
	{
		[OperationContract]
		UserAssocInvitationSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<UserAssocInvitationUpdateResult> AddOrUpdateEntities(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitation[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitation[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitation[] entities);

		[OperationContract]
		UserAssocInvitationPageBlock NextPageBlock(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, UserAssocInvitation prevlast);

		[OperationContract]
		IEnumerable<UserAssocInvitation> GetPageItems(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, UserAssocInvitation prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAssocInvitation> QueryDatabase(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAssocInvitation> QueryDatabaseLimited(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAssocInvitation> ConstraintQuery(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAssocInvitation> ConstraintQueryLimited(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Both User lookups take the whole invitation; the _FromUserID and _ToUserID suffixes tell
		/// which key field each one follows.
		/// </summary>
		[OperationContract]
		User MaterializeUser_FromUserID(CallContext cntx, UserAssocInvitation entity);

		[OperationContract]
		User MaterializeUser_ToUserID(CallContext cntx, UserAssocInvitation entity);

		/// <summary>
		/// Takes a max count and a string nextId along with the query expression, and returns a
		/// constraints collection rather than entities.
		/// </summary>
		[OperationContract]
		UserAssocInvitationSetConstraintsColl QuerySetConstraints(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// The key is directional: _FromUserID comes first and _ToUserID second here and in every
		/// keyed operation below. Since both are strings, a reversed pair still compiles.
		/// </summary>
		[OperationContract]
		UserAssocInvitation LoadEntityByKey(CallContext cntx, string _FromUserID, string _ToUserID);

		[OperationContract]
		UserAssocInvitation LoadEntityGraphRecurs(CallContext cntx, string _FromUserID, string _ToUserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<UserAssocInvitation> LoadEntityByNature(CallContext cntx, string _FromUserID, string _ToUserID);

		[OperationContract]
		string LoadEntityInvitationMessage(CallContext cntx, string _FromUserID, string _ToUserID);

		[OperationContract]
		void UpdateEntityInvitationMessage(CallContext cntx, string _FromUserID, string _ToUserID, string data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
