/*
 * Two client proxies built on the WCF ClientBase pass calls through Channel to remote services:
 * one for UserAssociationType and one for UserAssocInvitation. Every method wraps its remote call
 * in try/catch and sends any exception to HandleError, which gives it to DelHandleError when that
 * is set and otherwise rethrows it wrapped. When the exception is handled, methods return null, or
 * 0 for counts. Entities sent as arguments are first replaced by the result of ShallowCopy(false,
 * false). Entities that come back have StartAutoUpdating set to true, except those from
 * LoadEntityGraphRecurs and the set-returning calls.
 */
#pragma warning disable 1591

#pragma warning disable 1591

using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus 
{
	// ********************************************************************************
	// ********************************************************************************

	public class UserAssociationTypeServiceProxy :
		System.ServiceModel.ClientBase<IUserAssociationTypeService2>, IUserAssociationTypeService2 
	{
		/// <summary>
		/// When this is set, it receives every exception caught by the proxy methods, and the
		/// method then returns its default result. When it is null, HandleError throws. It is a
		/// public field, so it can be assigned or cleared at any time after construction.
		/// </summary>
		public System.Action<System.Exception> DelHandleError = null;

		#region construction

		/// <summary>
		/// Uses the endpoint configuration named "HTTP" from the application's configuration file,
		/// through the ClientBase constructor that takes an endpoint configuration name.
		/// </summary>
		public UserAssociationTypeServiceProxy() : base("HTTP") { }
		/// <summary>
		/// svcConfig is the name of an endpoint configuration section, so several endpoints can be
		/// chosen from the same configuration file.
		/// </summary>
		public UserAssociationTypeServiceProxy(string svcConfig) : base(svcConfig) { }
		/// <summary>
		/// Binding and address are given in code, so no endpoint configuration needs to exist for
		/// this proxy.
		/// </summary>
		public UserAssociationTypeServiceProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

		#endregion construction

		#region IEntityUpdateService

		public UserAssociationTypeSet GetSetInfo(CallContext cntx, string filter )
		{
			try
			{
				return Channel.GetSetInfo ( cntx, filter );
			}
			catch (System.Exception ex)
			{
				// When DelHandleError is set, a null return can mean either a null reply from the
				// service or a failure that was handled.
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		public ChangeOpResults<UserAssociationTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, UserAssociationTypeSet set, UserAssociationType[] entities )
		{
			try
			{
				// The reply is passed back as it is. The proxy does not set StartAutoUpdating on
				// anything inside the change results.
				return Channel.AddOrUpdateEntities ( cntx, set, entities );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		/// <summary>
		/// No result comes back from this call, so a caller learns of a failure only through
		/// DelHandleError or the thrown exception.
		/// </summary>
		public void EnqueueNewOrUpdateEntities(CallContext cntx, UserAssociationTypeSet set, UserAssociationType[] entities )
		{
			try
			{
				Channel.EnqueueNewOrUpdateEntities ( cntx, set, entities );
			}
			catch (System.Exception ex)
			{
				HandleError(ex);
			}
            finally
            {
            }
		}

		public OperationResults DeleteEntities(CallContext cntx, UserAssociationTypeSet set, UserAssociationType[] entities )
		{
			try
			{
				return Channel.DeleteEntities ( cntx, set, entities );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		#endregion

		#region IGetPage

		public UserAssociationTypePageBlock NextPageBlock(CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr, UserAssociationType prevlast )
		{
            try
            {
                // A null prevlast is forwarded as null. Otherwise the object from
                // ShallowCopy(false, false) is sent, and the reassignment changes only this local
                // parameter, not the caller's reference.
                if (prevlast != null) prevlast = prevlast.ShallowCopy ( false, false) ;
				return Channel.NextPageBlock ( cntx, set, qexpr, prevlast );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		public System.Collections.Generic.IEnumerable<UserAssociationType> GetPageItems(
			CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr, UserAssociationType prevlast )
		{
            try
            {
                if (prevlast != null) prevlast = prevlast.ShallowCopy ( false, false) ;
				// Select is deferred, so StartAutoUpdating is set on each item only as the caller
				// enumerates it, after this method has returned. If the channel replies with null,
				// Select throws ArgumentNullException inside the try, and HandleError receives it.
				return Channel.GetPageItems ( cntx, set, qexpr, prevlast ).Select(d => { d.StartAutoUpdating = true ; return d;} );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		#endregion

		#region IQueryExecutor

		public long QueryEntityCount(CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr )
		{
			try
			{
				return Channel.QueryEntityCount ( cntx, set, qexpr );
			}
			catch (System.Exception ex)
			{
				// A handled failure yields 0, the same value as a query that matched no entities.
				HandleError(ex); return 0;
			}
            finally
            {
            }
		}

		public System.Collections.Generic.IEnumerable<UserAssociationType> QueryDatabase(
							CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr )
		{
			try
			{
				// Same deferred pattern as GetPageItems: a null reply reaches HandleError through
				// Select's ArgumentNullException, and each item is flagged only when enumerated.
				return Channel.QueryDatabase ( cntx, set, qexpr ).Select(d => { d.StartAutoUpdating = true ; return d;} );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		public System.Collections.Generic.IEnumerable<UserAssociationType> QueryDatabaseLimited(
				CallContext cntx, UserAssociationTypeSet set, QueryExpresion qexpr, int maxRecords )
		{
			try
			{
				// maxRecords is forwarded unchecked. Any limit on its range is applied by the
				// service, not here.
				return Channel.QueryDatabaseLimited ( cntx, set, qexpr, maxRecords ).Select(d => { d.StartAutoUpdating = true ; return d;} );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		#endregion

		#region IMaterializeSpecificChildEntitySet

		public EventCalendarShareCircleSet MaterializeEventCalendarShareCircles(CallContext cntx, UserAssociationType entity )
		{
			try
			{
				// Unlike prevlast in the paging calls, entity is not null-checked. A null entity
				// raises NullReferenceException inside the try, which goes to HandleError. The
				// returned set object is not flagged.
				return Channel.MaterializeEventCalendarShareCircles ( cntx, entity.ShallowCopy ( false, false) );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		public System.Collections.Generic.IEnumerable<EventCalendarShareCircle> MaterializeAllEventCalendarShareCircles(CallContext cntx, UserAssociationType entity )
		{
			try
			{
				// Each returned EventCalendarShareCircle is flagged lazily during enumeration, as
				// in QueryDatabase.
				return Channel.MaterializeAllEventCalendarShareCircles ( cntx, entity.ShallowCopy ( false, false) ).Select(d => { d.StartAutoUpdating = true ; return d;} );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		#endregion


		#region IMaterializeSpecificParentEntity

		/* not required */

		#endregion

		#region IMaterializeSpecificParentEntitySet

		/* none found */

		#endregion

		#region IMaterializeSpecificChildEntitySet

		public UserAssociationSet MaterializeUserAssociations(CallContext cntx, UserAssociationType entity )
		{
			try
			{
				// Same pattern as MaterializeEventCalendarShareCircles: the shallow copy is sent,
				// and the returned set is passed back as it is.
				return Channel.MaterializeUserAssociations ( cntx, entity.ShallowCopy ( false, false) );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		public System.Collections.Generic.IEnumerable<UserAssociation> MaterializeAllUserAssociations(CallContext cntx, UserAssociationType entity )
		{
			try
			{
				// Deferred flagging again. Items enumerated a second time pass through the lambda
				// again, which sets the flag to true once more.
				return Channel.MaterializeAllUserAssociations ( cntx, entity.ShallowCopy ( false, false) ).Select(d => { d.StartAutoUpdating = true ; return d;} );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		#endregion

		#region IDirectEntityGraphService

		public UserAssociationType LoadEntityByKey(CallContext cntx, int _ID )
		{
			try
			{
				// A single entity is flagged immediately rather than lazily. The null check keeps
				// a null reply from causing a NullReferenceException.
				var temp = Channel.LoadEntityByKey ( cntx, _ID );
                if (temp != null) temp.StartAutoUpdating = true;
                return temp;
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		public UserAssociationType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets )
		{
			try
			{
				// The loaded graph is returned without setting StartAutoUpdating, either on the
				// root entity or on anything it contains.
				return Channel.LoadEntityGraphRecurs ( cntx, _ID, excludedSets, futherDrillSets );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		public System.Collections.Generic.List<UserAssociationType> LoadEntityByNature(CallContext cntx, int _ID )
		{
			try
			{
				// ToList runs the Select at once, so every item is flagged before the method
				// returns. The explicit null test replaces Select's ArgumentNullException path, so
				// a null reply returns null without calling HandleError.
				var temp = Channel.LoadEntityByNature(cntx, _ID);
				return temp == null ? null :
					temp.Select(d => { d.StartAutoUpdating = true ; return d;} ).ToList();
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		#endregion

		#region IQueryValidator

		public TokenOptions GetNextSorterOps(CallContext cntx, System.Collections.Generic.List<QToken> sorters )
		{
			try
			{
				// Query-building helpers forward their arguments unchanged and return the
				// service's TokenOptions, or null after a handled failure.
				return Channel.GetNextSorterOps ( cntx, sorters );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr )
		{
			try
			{
				return Channel.GetNextFilterOps ( cntx, qexpr, tkstr );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		#endregion

        /// <summary>
        /// This is the single error path for every method above. When DelHandleError is set, this
        /// returns normally and the caller's return statement supplies null or 0.
        /// </summary>
        private void HandleError(System.Exception ex)
        {
            if (DelHandleError != null)
                DelHandleError ( ex ) ;
            else
            {
                // The original exception, which may come from the channel, the client stack or a
                // NullReferenceException over an argument, is kept as InnerException. Its message
                // is always "server exception".
                throw new System.Exception("server exception", ex);
            }
        }
	}

	// ********************************************************************************
	// ********************************************************************************

	public class UserAssocInvitationServiceProxy :
		System.ServiceModel.ClientBase<IUserAssocInvitationService2>, IUserAssocInvitationService2 
	{
		/// <summary>
		/// Same role as the field in UserAssociationTypeServiceProxy. Each proxy instance has its
		/// own handler, so setting one does not affect the other.
		/// </summary>
		public System.Action<System.Exception> DelHandleError = null;

		#region construction

		/// <summary>
		/// Same three construction routes as the other proxy; the parameterless one again reads the
		/// "HTTP" endpoint configuration.
		/// </summary>
		public UserAssocInvitationServiceProxy() : base("HTTP") { }
		public UserAssocInvitationServiceProxy(string svcConfig) : base(svcConfig) { }
		public UserAssocInvitationServiceProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

		#endregion construction

		#region IEntityUpdateService

		public UserAssocInvitationSet GetSetInfo(CallContext cntx, string filter )
		{
			try
			{
				return Channel.GetSetInfo ( cntx, filter );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		public ChangeOpResults<UserAssocInvitationUpdateResult> AddOrUpdateEntities(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitation[] entities )
		{
			try
			{
				// Same forwarding as the other proxy's AddOrUpdateEntities; results come back
				// unflagged.
				return Channel.AddOrUpdateEntities ( cntx, set, entities );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		public void EnqueueNewOrUpdateEntities(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitation[] entities )
		{
			try
			{
				Channel.EnqueueNewOrUpdateEntities ( cntx, set, entities );
			}
			catch (System.Exception ex)
			{
				HandleError(ex);
			}
            finally
            {
            }
		}

		public OperationResults DeleteEntities(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitation[] entities )
		{
			try
			{
				return Channel.DeleteEntities ( cntx, set, entities );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		#endregion

		#region IGetPage

		public UserAssocInvitationPageBlock NextPageBlock(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, UserAssocInvitation prevlast )
		{
            try
            {
                // As in the other proxy, the copy replaces only the local parameter, and null is
                // forwarded as it is.
                if (prevlast != null) prevlast = prevlast.ShallowCopy ( false, false) ;
				return Channel.NextPageBlock ( cntx, set, qexpr, prevlast );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		public System.Collections.Generic.IEnumerable<UserAssocInvitation> GetPageItems(
			CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, UserAssocInvitation prevlast )
		{
            try
            {
                if (prevlast != null) prevlast = prevlast.ShallowCopy ( false, false) ;
				// Items are flagged lazily during enumeration, after this method has returned.
				return Channel.GetPageItems ( cntx, set, qexpr, prevlast ).Select(d => { d.StartAutoUpdating = true ; return d;} );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		#endregion

		#region IQueryExecutor

		public long QueryEntityCount(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr )
		{
			try
			{
				return Channel.QueryEntityCount ( cntx, set, qexpr );
			}
			catch (System.Exception ex)
			{
				// A handled failure gives 0, which cannot be told apart from an empty match.
				HandleError(ex); return 0;
			}
            finally
            {
            }
		}

		public System.Collections.Generic.IEnumerable<UserAssocInvitation> QueryDatabase(
							CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr )
		{
			try
			{
				return Channel.QueryDatabase ( cntx, set, qexpr ).Select(d => { d.StartAutoUpdating = true ; return d;} );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		public System.Collections.Generic.IEnumerable<UserAssocInvitation> QueryDatabaseLimited(
				CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, int maxRecords )
		{
			try
			{
				// maxRecords goes to the service without checks.
				return Channel.QueryDatabaseLimited ( cntx, set, qexpr, maxRecords ).Select(d => { d.StartAutoUpdating = true ; return d;} );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		#endregion

		#region IConstraintQueryExecutor

		public long ConstraintQueryEntityCount(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints constraints, QueryExpresion qexpr )
		{
			try
			{
				// The constraints object is forwarded unchanged, not shallow-copied as entities
				// are.
				return Channel.ConstraintQueryEntityCount ( cntx, set, constraints, qexpr );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return 0;
			}
            finally
            {
            }
		}

		public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints[] cnstSets, QueryExpresion qexpr )
		{
			try
			{
				// The array of constraint sets is forwarded as it is, and the ConstraintsPtr array
				// comes back unchanged. A handled failure gives null.
				return Channel.ConstraintsFindMatches ( cntx, set, cnstSets, qexpr );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		public System.Collections.Generic.IEnumerable<UserAssocInvitation> ConstraintQuery(
					CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints constraints, QueryExpresion qexpr )
		{
			try
			{
				// Same deferred flagging and null-reply behaviour as QueryDatabase, applied to the
				// constrained query.
				return Channel.ConstraintQuery ( cntx, set, constraints, qexpr ).Select(d => { d.StartAutoUpdating = true ; return d;} );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		public System.Collections.Generic.IEnumerable<UserAssocInvitation> ConstraintQueryLimited(
				CallContext cntx, UserAssocInvitationSet set, UserAssocInvitationSetConstraints constraints, QueryExpresion qexpr, int maxRecords )
		{
			try
			{
				// Combines the constraint filter with maxRecords, and flags items lazily as the
				// caller enumerates them.
				return Channel.ConstraintQueryLimited ( cntx, set, constraints, qexpr, maxRecords ).Select(d => { d.StartAutoUpdating = true ; return d;} );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		#endregion

		#region IMaterializeSpecificParentEntity

		public User MaterializeUser_FromUserID(CallContext cntx, UserAssocInvitation entity )
		{
			try
			{
				// The invitation is shallow-copied before it is sent. The single User returned is
				// flagged at once, and a null reply is returned without touching it.
				var temp = Channel.MaterializeUser_FromUserID ( cntx, entity.ShallowCopy ( false, false) );
                if (temp != null) temp.StartAutoUpdating = true;
                return temp;
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		public User MaterializeUser_ToUserID(CallContext cntx, UserAssocInvitation entity )
		{
			try
			{
				// Same steps as MaterializeUser_FromUserID, but for the parent found through the
				// ToUserID side of the invitation.
				var temp = Channel.MaterializeUser_ToUserID ( cntx, entity.ShallowCopy ( false, false) );
                if (temp != null) temp.StartAutoUpdating = true;
                return temp;
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		#endregion

		#region IMaterializeSpecificParentEntitySet

		/* none found */

		#endregion

		#region Materialize

		public UserAssocInvitationSetConstraintsColl QuerySetConstraints(CallContext cntx, UserAssocInvitationSet set, QueryExpresion qexpr, int max, string nextId)
		{
			try
			{
				// max and nextId are forwarded unchanged. The returned collection is not flagged.
				return Channel.QuerySetConstraints( cntx, set, qexpr, max, nextId );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		#endregion

		#region IDirectEntityGraphService

		public UserAssocInvitation LoadEntityByKey(CallContext cntx, string _FromUserID, string _ToUserID )
		{
			try
			{
				// This entity has a two-part key, so both _FromUserID and _ToUserID must be
				// passed. The result is flagged only when it is not null.
				var temp = Channel.LoadEntityByKey ( cntx, _FromUserID, _ToUserID );
                if (temp != null) temp.StartAutoUpdating = true;
                return temp;
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		public UserAssocInvitation LoadEntityGraphRecurs(CallContext cntx, string _FromUserID, string _ToUserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets )
		{
			try
			{
				// As in the other proxy, the graph is returned without setting StartAutoUpdating.
				return Channel.LoadEntityGraphRecurs ( cntx, _FromUserID, _ToUserID, excludedSets, futherDrillSets );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		public System.Collections.Generic.List<UserAssocInvitation> LoadEntityByNature(CallContext cntx, string _FromUserID, string _ToUserID )
		{
			try
			{
				// The list is built eagerly with ToList, so every item is flagged before return,
				// and a null reply returns null without going through HandleError.
				var temp = Channel.LoadEntityByNature(cntx, _FromUserID, _ToUserID);
				return temp == null ? null :
					temp.Select(d => { d.StartAutoUpdating = true ; return d;} ).ToList();
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		#endregion

		#region InstanceMethod

		/* UserAssocInvitation IUserAssocInvitationService2 */

		public string LoadEntityInvitationMessage(CallContext cntx, string _FromUserID, string _ToUserID)
		{
			try
			{
				// The message is fetched on its own by the invitation's two key values, so no
				// entity object is sent.
				return Channel.LoadEntityInvitationMessage( cntx, _FromUserID, _ToUserID );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}
		
		public void UpdateEntityInvitationMessage(CallContext cntx, string _FromUserID, string _ToUserID, string data)
		{
			try
			{
				// The message data is sent by key alone; a failure reaches the caller only through
				// DelHandleError or the thrown exception.
				Channel.UpdateEntityInvitationMessage( cntx, _FromUserID, _ToUserID, data );
			}
			catch (System.Exception ex)
			{
				HandleError(ex);
			}
            finally
            {
            }
		}

		#endregion

		#region IQueryValidator

		public TokenOptions GetNextSorterOps(CallContext cntx, System.Collections.Generic.List<QToken> sorters )
		{
			try
			{
				return Channel.GetNextSorterOps ( cntx, sorters );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr )
		{
			try
			{
				return Channel.GetNextFilterOps ( cntx, qexpr, tkstr );
			}
			catch (System.Exception ex)
			{
				HandleError(ex); return null;
			}
            finally
            {
            }
		}

		#endregion

        private void HandleError(System.Exception ex)
        {
            if (DelHandleError != null)
                DelHandleError ( ex ) ;
            else
            {
                // Same wrapping as the other proxy: the caught exception becomes the
                // InnerException of a new exception with the message "server exception".
                throw new System.Exception("server exception", ex);
            }
        }
	}
}
#pragma warning restore 1591
