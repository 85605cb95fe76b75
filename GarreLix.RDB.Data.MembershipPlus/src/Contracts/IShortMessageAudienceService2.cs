/*
 * Exposes the audience entity set as a WCF contract keyed by the string pair _MsgID and _UserID.
 * It offers the same set, change, paging, counting and constraint-query operations as the other
 * entity contracts, plus resolution of both the ShortMessage and the User an audience entry refers
 * to. QuerySetConstraints takes a max count and a string nextId and returns a constraints
 * collection rather than entities. Every operation takes a CallContext first.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IShortMessageAudienceService2
	{
		[OperationContract]
		ShortMessageAudienceSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<ShortMessageAudienceUpdateResult> AddOrUpdateEntities(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudience[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudience[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudience[] entities);

		[OperationContract]
		ShortMessageAudiencePageBlock NextPageBlock(CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr, ShortMessageAudience prevlast);

		[OperationContract]
		IEnumerable<ShortMessageAudience> GetPageItems(CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr, ShortMessageAudience prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageAudience> QueryDatabase(CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr);

		/// <summary>
		/// maxRecords is a plain int; QueryDatabaseLimited and ConstraintQueryLimited are the
		/// bounded forms of QueryDatabase and ConstraintQuery and otherwise take the same
		/// arguments.
		/// </summary>
		[OperationContract]
		IEnumerable<ShortMessageAudience> QueryDatabaseLimited(CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudienceSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudienceSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageAudience> ConstraintQuery(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudienceSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageAudience> ConstraintQueryLimited(CallContext cntx, ShortMessageAudienceSet set, ShortMessageAudienceSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Each Materialize...Ref takes a whole ShortMessageAudience rather than a key, so the
		/// caller passes an entity it already holds. This one returns the ShortMessage side, and
		/// MaterializeUserRef returns the User side.
		/// </summary>
		[OperationContract]
		ShortMessage MaterializeShortMessageRef(CallContext cntx, ShortMessageAudience entity);

		[OperationContract]
		User MaterializeUserRef(CallContext cntx, ShortMessageAudience entity);

		[OperationContract]
		ShortMessageAudienceSetConstraintsColl QuerySetConstraints(CallContext cntx, ShortMessageAudienceSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Both key parts are required, in the order _MsgID then _UserID, and the same order holds
		/// in LoadEntityGraphRecurs and LoadEntityByNature. Because both parts are strings, a call
		/// with the two swapped still compiles.
		/// </summary>
		[OperationContract]
		ShortMessageAudience LoadEntityByKey(CallContext cntx, string _MsgID, string _UserID);

		[OperationContract]
		ShortMessageAudience LoadEntityGraphRecurs(CallContext cntx, string _MsgID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<ShortMessageAudience> LoadEntityByNature(CallContext cntx, string _MsgID, string _UserID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
