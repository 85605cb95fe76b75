/*
 * Exposes short messages as a WCF contract keyed by a string _ID. Besides the common set, change,
 * paging, counting and constraint operations, a message offers six single-reference lookups:
 * application, upper message, type, user group, and the users behind FromID and ToID. It also has
 * child sets of attachments, audiences and short messages. Messages can be loaded as EntityAbs
 * tree nodes: as roots, as a parent or children of a node, or as a hierarchy around an entity.
 * Message bytes go through LoadEntityMsgData and UpdateEntityMsgData.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IShortMessageService2
	{
		[OperationContract]
		ShortMessageSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<ShortMessageUpdateResult> AddOrUpdateEntities(CallContext cntx, ShortMessageSet set, ShortMessage[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, ShortMessageSet set, ShortMessage[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, ShortMessageSet set, ShortMessage[] entities);

		[OperationContract]
		ShortMessagePageBlock NextPageBlock(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, ShortMessage prevlast);

		[OperationContract]
		IEnumerable<ShortMessage> GetPageItems(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, ShortMessage prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessage> QueryDatabase(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessage> QueryDatabaseLimited(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, ShortMessageSet set, ShortMessageSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, ShortMessageSet set, ShortMessageSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessage> ConstraintQuery(CallContext cntx, ShortMessageSet set, ShortMessageSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessage> ConstraintQueryLimited(CallContext cntx, ShortMessageSet set, ShortMessageSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, ShortMessage entity);

		/// <summary>
		/// Returns a ShortMessage for a ShortMessage, so this reference leads back into the same
		/// entity set rather than to another type.
		/// </summary>
		[OperationContract]
		ShortMessage MaterializeUpperRef(CallContext cntx, ShortMessage entity);

		[OperationContract]
		ShortMessageType MaterializeShortMessageTypeRef(CallContext cntx, ShortMessage entity);

		[OperationContract]
		UserGroup MaterializeUserGroupRef(CallContext cntx, ShortMessage entity);

		/// <summary>
		/// There are two User lookups because a message carries two user references. The _FromID
		/// and _ToID suffixes name the reference each one resolves, and both take the whole message
		/// entity.
		/// </summary>
		[OperationContract]
		User MaterializeUser_FromID(CallContext cntx, ShortMessage entity);

		[OperationContract]
		User MaterializeUser_ToID(CallContext cntx, ShortMessage entity);

		[OperationContract]
		ShortMessageSetConstraintsColl QuerySetConstraints(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Each child relation comes in two forms: MaterializeX returns the related set object,
		/// while MaterializeAllX returns the related entities themselves as an IEnumerable.
		/// </summary>
		[OperationContract]
		ShortMessageAttachmentSet MaterializeShortMessageAttachments(CallContext cntx, ShortMessage entity);

		[OperationContract]
		IEnumerable<ShortMessageAttachment> MaterializeAllShortMessageAttachments(CallContext cntx, ShortMessage entity);

		[OperationContract]
		ShortMessageAudienceSet MaterializeShortMessageAudiences(CallContext cntx, ShortMessage entity);

		[OperationContract]
		IEnumerable<ShortMessageAudience> MaterializeAllShortMessageAudiences(CallContext cntx, ShortMessage entity);

		[OperationContract]
		ShortMessageSet MaterializeShortMessages(CallContext cntx, ShortMessage entity);

		[OperationContract]
		IEnumerable<ShortMessage> MaterializeAllShortMessages(CallContext cntx, ShortMessage entity);

		[OperationContract]
		ShortMessage LoadEntityByKey(CallContext cntx, string _ID);

		[OperationContract]
		ShortMessage LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<ShortMessage> LoadEntityByNature(CallContext cntx, string _ID);

		/// <summary>
		/// The tree operations work on EntityAbs&lt;ShortMessage&gt; wrappers rather than bare
		/// entities. LoadEntityParent and LoadEntityChildren each take such a node and return its
		/// parent node or its child nodes, so walking the tree means passing the returned nodes
		/// back in.
		/// </summary>
		[OperationContract]
		IEnumerable<EntityAbs<ShortMessage>> LoadEntitySetRoots(CallContext cntx);

		[OperationContract]
		EntityAbs<ShortMessage> LoadEntityParent(CallContext cntx, EntityAbs<ShortMessage> node);

		[OperationContract]
		IEnumerable<EntityAbs<ShortMessage>> LoadEntityChildren(CallContext cntx, EntityAbs<ShortMessage> node);

		[OperationContract]
		EntityAbs<ShortMessage> LoadEntityFullHierarchyRecurs(CallContext cntx, ShortMessage entity);

		/// <summary>
		/// Takes two separate int bounds, uplev and lowlev, alongside the entity, whereas
		/// LoadEntityFullHierarchyRecurs takes only the entity.
		/// </summary>
		[OperationContract]
		EntityAbs<ShortMessage> LoadEntityHierarchyRecurs(CallContext cntx, ShortMessage entity, int uplev, int lowlev);

		[OperationContract]
		byte[] LoadEntityMsgData(CallContext cntx, string _ID);

		[OperationContract]
		void UpdateEntityMsgData(CallContext cntx, string _ID, byte[] data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
