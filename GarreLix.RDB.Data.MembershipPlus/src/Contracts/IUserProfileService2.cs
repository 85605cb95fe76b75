/*
 * Defines the WCF contract for UserProfile records, keyed by a long _ID, with the common write,
 * paging, query, constraint and token-option operations. Profile values move through their own
 * calls: binary and string values are read and written by _ID apart from the entity.
 * LoadEntityByNature finds records by _PropName, _ApplicationID and _UserID.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IUserProfileService2
	{
		[OperationContract]
		UserProfileSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<UserProfileUpdateResult> AddOrUpdateEntities(CallContext cntx, UserProfileSet set, UserProfile[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserProfileSet set, UserProfile[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UserProfileSet set, UserProfile[] entities);

		[OperationContract]
		UserProfilePageBlock NextPageBlock(CallContext cntx, UserProfileSet set, QueryExpresion qexpr, UserProfile prevlast);

		[OperationContract]
		IEnumerable<UserProfile> GetPageItems(CallContext cntx, UserProfileSet set, QueryExpresion qexpr, UserProfile prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserProfileSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserProfile> QueryDatabase(CallContext cntx, UserProfileSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserProfile> QueryDatabaseLimited(CallContext cntx, UserProfileSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, UserProfileSet set, UserProfileSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserProfileSet set, UserProfileSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserProfile> ConstraintQuery(CallContext cntx, UserProfileSet set, UserProfileSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserProfile> ConstraintQueryLimited(CallContext cntx, UserProfileSet set, UserProfileSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Each Materialize…Ref operation takes one UserProfile and returns a single entity, here
		/// an Application_, then a UserProfileType and a User.
		/// </summary>
		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, UserProfile entity);

		[OperationContract]
		UserProfileType MaterializeUserProfileTypeRef(CallContext cntx, UserProfile entity);

		[OperationContract]
		User MaterializeUserRef(CallContext cntx, UserProfile entity);

		[OperationContract]
		UserProfileSetConstraintsColl QuerySetConstraints(CallContext cntx, UserProfileSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// The key is a long, so callers holding int or string ids must widen or parse them before
		/// calling.
		/// </summary>
		[OperationContract]
		UserProfile LoadEntityByKey(CallContext cntx, long _ID);

		[OperationContract]
		UserProfile LoadEntityGraphRecurs(CallContext cntx, long _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// All three lookup arguments are strings, taken in the order _PropName, _ApplicationID,
		/// _UserID, so swapping two of them still compiles.
		/// </summary>
		[OperationContract]
		List<UserProfile> LoadEntityByNature(CallContext cntx, string _PropName, string _ApplicationID, string _UserID);

		/// <summary>
		/// The binary and string value operations share the same long _ID. Their update operations
		/// return void without IsOneWay, so a caller still waits for the reply.
		/// </summary>
		[OperationContract]
		byte[] LoadEntityBinaryValue(CallContext cntx, long _ID);

		[OperationContract]
		void UpdateEntityBinaryValue(CallContext cntx, long _ID, byte[] data);

		[OperationContract]
		string LoadEntityStringValue(CallContext cntx, long _ID);

		[OperationContract]
		void UpdateEntityStringValue(CallContext cntx, long _ID, string data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
