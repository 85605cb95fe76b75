/*
 * Exposes user associations as a WCF contract keyed by three parts: the strings _FromUserID and
 * _ToUserID and the int _TypeID. It has the common set, change, paging, counting and constraint
 * operations, QuerySetConstraints, lookups of the association's UserAssociationType and both
 * Users, and a separate string channel for AssocMemo. Every operation takes a CallContext first.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IUserAssociationService2
	{
		[OperationContract]
		UserAssociationSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// AddOrUpdateEntities returns ChangeOpResults of UserAssociationUpdateResult, while
		/// DeleteEntities returns the non-generic OperationResults, so the two give differently
		/// shaped feedback.
		/// </summary>
		[OperationContract]
		ChangeOpResults<UserAssociationUpdateResult> AddOrUpdateEntities(CallContext cntx, UserAssociationSet set, UserAssociation[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserAssociationSet set, UserAssociation[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UserAssociationSet set, UserAssociation[] entities);

		[OperationContract]
		UserAssociationPageBlock NextPageBlock(CallContext cntx, UserAssociationSet set, QueryExpresion qexpr, UserAssociation prevlast);

		[OperationContract]
		IEnumerable<UserAssociation> GetPageItems(CallContext cntx, UserAssociationSet set, QueryExpresion qexpr, UserAssociation prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserAssociationSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAssociation> QueryDatabase(CallContext cntx, UserAssociationSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAssociation> QueryDatabaseLimited(CallContext cntx, UserAssociationSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, UserAssociationSet set, UserAssociationSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserAssociationSet set, UserAssociationSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAssociation> ConstraintQuery(CallContext cntx, UserAssociationSet set, UserAssociationSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserAssociation> ConstraintQueryLimited(CallContext cntx, UserAssociationSet set, UserAssociationSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		UserAssociationType MaterializeUserAssociationTypeRef(CallContext cntx, UserAssociation entity);

		[OperationContract]
		User MaterializeUser_FromUserID(CallContext cntx, UserAssociation entity);

		[OperationContract]
		User MaterializeUser_ToUserID(CallContext cntx, UserAssociation entity);

		[OperationContract]
		UserAssociationSetConstraintsColl QuerySetConstraints(CallContext cntx, UserAssociationSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// All three key parts are needed, in the order _FromUserID, _ToUserID, _TypeID. The same
		/// two users with a different _TypeID form a different key, so the pair alone does not
		/// identify an association.
		/// </summary>
		[OperationContract]
		UserAssociation LoadEntityByKey(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID);

		[OperationContract]
		UserAssociation LoadEntityGraphRecurs(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<UserAssociation> LoadEntityByNature(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID);

		[OperationContract]
		string LoadEntityAssocMemo(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID);

		/// <summary>
		/// Takes the full three-part key followed by the new memo text as data; LoadEntityAssocMemo
		/// returns that text as a string under the same key.
		/// </summary>
		[OperationContract]
		void UpdateEntityAssocMemo(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID, string data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
