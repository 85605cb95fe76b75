/*
 * Defines the WCF contract for UserProfileType records, keyed by an int _ID. It has set-based
 * writes, paging, counts, full and capped queries and sort/filter token helpers, but no constraint
 * operations. MaterializeUserProfiles returns the profiles of a type as a set object, and
 * MaterializeAllUserProfiles returns them as a sequence.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IUserProfileTypeService2
	{
		[OperationContract]
		UserProfileTypeSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<UserProfileTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, UserProfileTypeSet set, UserProfileType[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserProfileTypeSet set, UserProfileType[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UserProfileTypeSet set, UserProfileType[] entities);

		[OperationContract]
		UserProfileTypePageBlock NextPageBlock(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr, UserProfileType prevlast);

		[OperationContract]
		IEnumerable<UserProfileType> GetPageItems(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr, UserProfileType prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserProfileType> QueryDatabase(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<UserProfileType> QueryDatabaseLimited(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		UserProfileSet MaterializeUserProfiles(CallContext cntx, UserProfileType entity);

		[OperationContract]
		IEnumerable<UserProfile> MaterializeAllUserProfiles(CallContext cntx, UserProfileType entity);

		[OperationContract]
		UserProfileType LoadEntityByKey(CallContext cntx, int _ID);

		[OperationContract]
		UserProfileType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// The three lookup strings go in the order _ClrType, _SerializationProvider,
		/// _SerializeType. The compiler cannot catch two of them swapped, and the result is a List.
		/// </summary>
		[OperationContract]
		List<UserProfileType> LoadEntityByNature(CallContext cntx, string _ClrType, string _SerializationProvider, string _SerializeType);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		/// <summary>
		/// GetNextFilterOps takes the current QueryExpresion and a token string, while
		/// GetNextSorterOps takes only the sorter tokens gathered so far.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
