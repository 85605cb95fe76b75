/*
 * Defines the WCF contract for UserDetail records. Every operation takes a CallContext first,
 * followed by a UserDetailSet with entities, a QueryExpresion, or the record's string _ID. Reads
 * come as paged blocks, full or capped sequences, counts and constraint queries. Writes go through
 * the set-based operations and through separate description and photo calls. System is imported
 * for the nullable DateTime in UpdateEntityPhoto.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// ServiceContract lets WCF build endpoints and client proxies from this interface, so renaming
	/// an operation or its parameters changes what existing clients must send.
	/// </summary>
	[ServiceContract]
	public interface IUserDetailService2
	{
		[OperationContract]
		UserDetailSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<UserDetailUpdateResult> AddOrUpdateEntities(CallContext cntx, UserDetailSet set, UserDetail[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserDetailSet set, UserDetail[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UserDetailSet set, UserDetail[] entities);

		/// <summary>
		/// NextPageBlock and GetPageItems take identical arguments, and the cursor prevlast is an
		/// entity of the paged type rather than an index. The first wraps its answer in a
		/// UserDetailPageBlock, while the second returns the items bare.
		/// </summary>
		[OperationContract]
		UserDetailPageBlock NextPageBlock(CallContext cntx, UserDetailSet set, QueryExpresion qexpr, UserDetail prevlast);

		[OperationContract]
		IEnumerable<UserDetail> GetPageItems(CallContext cntx, UserDetailSet set, QueryExpresion qexpr, UserDetail prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserDetailSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserDetail> QueryDatabase(CallContext cntx, UserDetailSet set, QueryExpresion qexpr);

		/// <summary>
		/// maxRecords is a plain int, so the contract itself puts no bound on it.
		/// </summary>
		[OperationContract]
		IEnumerable<UserDetail> QueryDatabaseLimited(CallContext cntx, UserDetailSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, UserDetailSet set, UserDetailSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserDetailSet set, UserDetailSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserDetail> ConstraintQuery(CallContext cntx, UserDetailSet set, UserDetailSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserDetail> ConstraintQueryLimited(CallContext cntx, UserDetailSet set, UserDetailSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, UserDetail entity);

		[OperationContract]
		User MaterializeUserRef(CallContext cntx, UserDetail entity);

		[OperationContract]
		UserDetailSetConstraintsColl QuerySetConstraints(CallContext cntx, UserDetailSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// The key is one string _ID. LoadEntityByNature instead matches on _ApplicationID and
		/// _UserID and returns a List that may hold several records.
		/// </summary>
		[OperationContract]
		UserDetail LoadEntityByKey(CallContext cntx, string _ID);

		[OperationContract]
		UserDetail LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<UserDetail> LoadEntityByNature(CallContext cntx, string _ApplicationID, string _UserID);

		[OperationContract]
		string LoadEntityDescription(CallContext cntx, string _ID);

		[OperationContract]
		void UpdateEntityDescription(CallContext cntx, string _ID, string data);

		/// <summary>
		/// Photo bytes move apart from the entity: this call returns them alone, and
		/// UpdateEntityPhoto sends them with a nullable modification time and a MIME string.
		/// </summary>
		[OperationContract]
		byte[] LoadEntityPhoto(CallContext cntx, string _ID);

		[OperationContract]
		void UpdateEntityPhoto(CallContext cntx, string _ID, DateTime? _PhotoLastModified, string _PhotoMime, byte[] data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
