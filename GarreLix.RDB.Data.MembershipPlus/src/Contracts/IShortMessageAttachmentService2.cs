/*
 * Exposes the attachment entity set as a WCF contract: operations to read set info, add, update,
 * queue, delete, query, count and page attachments, to resolve the ShortMessage an attachment
 * refers to, and to load or update its MsgData bytes by key. Every operation takes a CallContext
 * as its first argument, and the attachment key throughout is a single string _ID.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// ServiceContract makes the interface a WCF contract, and only methods marked
	/// OperationContract are exposed. WCF needs each operation name in a contract to be unique, so
	/// adding an overload of an existing name without giving it a distinct Name would fail when the
	/// contract description is built.
	/// </summary>
	[ServiceContract]
	public interface IShortMessageAttachmentService2
	{
		[OperationContract]
		ShortMessageAttachmentSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<ShortMessageAttachmentUpdateResult> AddOrUpdateEntities(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachment[] entities);

		/// <summary>
		/// Returns void but is not marked IsOneWay, so the call is still request-reply: the caller
		/// waits for the service and sees any fault, but gets no per-entity results the way
		/// AddOrUpdateEntities does.
		/// </summary>
		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachment[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachment[] entities);

		[OperationContract]
		ShortMessageAttachmentPageBlock NextPageBlock(CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr, ShortMessageAttachment prevlast);

		[OperationContract]
		IEnumerable<ShortMessageAttachment> GetPageItems(CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr, ShortMessageAttachment prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageAttachment> QueryDatabase(CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageAttachment> QueryDatabaseLimited(CallContext cntx, ShortMessageAttachmentSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachmentSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachmentSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageAttachment> ConstraintQuery(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachmentSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageAttachment> ConstraintQueryLimited(CallContext cntx, ShortMessageAttachmentSet set, ShortMessageAttachmentSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		ShortMessage MaterializeShortMessageRef(CallContext cntx, ShortMessageAttachment entity);

		[OperationContract]
		ShortMessageAttachment LoadEntityByKey(CallContext cntx, string _ID);

		[OperationContract]
		ShortMessageAttachment LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<ShortMessageAttachment> LoadEntityByNature(CallContext cntx, string _ID);

		/// <summary>
		/// MsgData has its own pair of operations, keyed by the same string _ID as LoadEntityByKey;
		/// UpdateEntityMsgData takes the new content as one whole byte array, with no offset or
		/// length.
		/// </summary>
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
