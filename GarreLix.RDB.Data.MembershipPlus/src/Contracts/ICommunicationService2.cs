/*
 * Defines the WCF service contract through which clients read and write Communication entities,
 * each keyed by a single string _ID. Every operation takes a CallContext first. Writes go through
 * AddOrUpdateEntities, EnqueueNewOrUpdateEntities or DeleteEntities. Reads go through the paged,
 * counted, limited and constraint-filtered query operations. The Materialize operations fetch the
 * Application_, CommunicationType and User that a Communication refers to.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Only methods marked OperationContract are exposed. WCF also needs each operation name in a
	/// contract to be unique, so an overload added here would need a distinct Name on its
	/// attribute.
	/// </summary>
	[ServiceContract]
	public interface ICommunicationService2
	{
		[OperationContract]
		CommunicationSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<CommunicationUpdateResult> AddOrUpdateEntities(CallContext cntx, CommunicationSet set, Communication[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, CommunicationSet set, Communication[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, CommunicationSet set, Communication[] entities);

		/// <summary>
		/// NextPageBlock and GetPageItems take the same arguments, including a Communication
		/// prevlast. The first returns a CommunicationPageBlock and the second a plain sequence of
		/// Communications.
		/// </summary>
		[OperationContract]
		CommunicationPageBlock NextPageBlock(CallContext cntx, CommunicationSet set, QueryExpresion qexpr, Communication prevlast);

		[OperationContract]
		IEnumerable<Communication> GetPageItems(CallContext cntx, CommunicationSet set, QueryExpresion qexpr, Communication prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, CommunicationSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Communication> QueryDatabase(CallContext cntx, CommunicationSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Communication> QueryDatabaseLimited(CallContext cntx, CommunicationSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, CommunicationSet set, CommunicationSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, CommunicationSet set, CommunicationSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Communication> ConstraintQuery(CallContext cntx, CommunicationSet set, CommunicationSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<Communication> ConstraintQueryLimited(CallContext cntx, CommunicationSet set, CommunicationSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Each Materialize...Ref operation takes a whole Communication and returns the single
		/// entity of another type that it refers to. The CommunicationType end of this link is
		/// MaterializeCommunications in ICommunicationTypeService2.
		/// </summary>
		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, Communication entity);

		[OperationContract]
		CommunicationType MaterializeCommunicationTypeRef(CallContext cntx, Communication entity);

		[OperationContract]
		User MaterializeUserRef(CallContext cntx, Communication entity);

		[OperationContract]
		CommunicationSetConstraintsColl QuerySetConstraints(CallContext cntx, CommunicationSet set, QueryExpresion qexpr, int max, string nextId);

		[OperationContract]
		Communication LoadEntityByKey(CallContext cntx, string _ID);

		[OperationContract]
		Communication LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<Communication> LoadEntityByNature(CallContext cntx, string _ID);

		/// <summary>
		/// The comment text has its own load and update pair keyed by _ID, separate from
		/// LoadEntityByKey.
		/// </summary>
		[OperationContract]
		string LoadEntityComment(CallContext cntx, string _ID);

		[OperationContract]
		void UpdateEntityComment(CallContext cntx, string _ID, string data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
