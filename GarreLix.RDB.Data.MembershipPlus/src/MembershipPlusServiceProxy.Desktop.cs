/*
 * Gives desktop clients typed access to three remote entity services: event-calendar share
 * circles, event types and member callbacks. Each class derives from WCF ClientBase over its
 * service contract and also implements that contract. Every call forwards to Channel with the same
 * arguments, except that entity arguments are sent as ShallowCopy(false, false) copies. Entities
 * returned by key, by nature, by reference or by query get StartAutoUpdating set to true before
 * the caller reads them. Any exception inside a call goes to the class's HandleError. That method
 * either passes the exception to the DelHandleError delegate, so the call returns null or 0, or
 * rethrows it wrapped.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Client for IEventCalendarShareCircleService2, whose entities are keyed by an int
	/// _AssocTypeID together with a string _EventID. As a ClientBase, an instance holds a WCF
	/// channel built from whichever endpoint its constructor selected.
	/// </summary>
	public class EventCalendarShareCircleServiceProxy: ClientBase<IEventCalendarShareCircleService2>, IEventCalendarShareCircleService2
	{
		/// <summary>
		/// Optional error sink that every method reaches through HandleError, and it is read at the
		/// moment a call fails. When it is null, failures surface as an Exception with the message
		/// "server exception". When it is set, it receives the original exception and the failing
		/// method returns null, 0 or nothing instead of throwing.
		/// </summary>
		public Action<Exception> DelHandleError = null;

		/// <summary>
		/// Uses the client endpoint configuration named "HTTP", so an endpoint with that name must
		/// be defined in the application's configuration for construction to succeed.
		/// </summary>
		public EventCalendarShareCircleServiceProxy()
		    : base("HTTP")
		{}

		/// <summary>
		/// svcConfig is taken as an endpoint configuration name, which lets callers choose a
		/// configured endpoint other than "HTTP".
		/// </summary>
		public EventCalendarShareCircleServiceProxy(string svcConfig)
		    : base(svcConfig)
		{}

		/// <summary>
		/// Builds the channel from an explicit binding and address, without reading endpoint
		/// settings from the configuration file.
		/// </summary>
		public EventCalendarShareCircleServiceProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
		    : base(binding, remoteAddress)
		{}

		public EventCalendarShareCircleSet GetSetInfo(CallContext cntx, string filter)
		{
			try 
			{ 
			    // Passed straight through. On a handled failure this returns null, so callers that
			    // set DelHandleError must check the result for null.
			    return Channel.GetSetInfo(cntx, filter); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public ChangeOpResults <EventCalendarShareCircleUpdateResult>AddOrUpdateEntities(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircle[] entities)
		{
			try 
			{ 
			    return Channel.AddOrUpdateEntities(cntx, set, entities); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public void EnqueueNewOrUpdateEntities(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircle[] entities)
		{
			try 
			{ 
			    // Because this method returns nothing, a handled failure leaves the caller no sign
			    // of it apart from the DelHandleError call itself.
			    Channel.EnqueueNewOrUpdateEntities(cntx, set, entities); 
			} catch (Exception ex) { HandleError(ex); } 
		}

		public OperationResults DeleteEntities(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircle[] entities)
		{
			try 
			{ 
			    return Channel.DeleteEntities(cntx, set, entities); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public EventCalendarShareCirclePageBlock NextPageBlock(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, EventCalendarShareCircle prevlast)
		{
			try 
			{ prevlast = prevlast != null ? prevlast.ShallowCopy(false, false) : null; 
			    return Channel.NextPageBlock(cntx, set, qexpr, prevlast); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public IEnumerable <EventCalendarShareCircle>GetPageItems(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, EventCalendarShareCircle prevlast)
		{
			try 
			{ prevlast = prevlast != null ? prevlast.ShallowCopy(false, false) : null; 
			    // Select is deferred, so StartAutoUpdating is set on each item only when the
			    // caller enumerates the result. The flag is set again on every later enumeration,
			    // and items that are never read are never flagged.
			    return Channel.GetPageItems(cntx, set, qexpr, prevlast).Select((ob) => { ob.StartAutoUpdating = true; return ob; }); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public long QueryEntityCount(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr)
		{
			try 
			{ 
			    // A handled failure returns 0, the same value a query matching nothing would give,
			    // so a zero count alone does not prove success.
			    return Channel.QueryEntityCount(cntx, set, qexpr); 
			} catch (Exception ex) { HandleError(ex); } return 0;
		}

		public IEnumerable <EventCalendarShareCircle>QueryDatabase(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr)
		{
			try 
			{ 
			    return Channel.QueryDatabase(cntx, set, qexpr).Select((ob) => { ob.StartAutoUpdating = true; return ob; }); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public IEnumerable <EventCalendarShareCircle>QueryDatabaseLimited(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, int maxRecords)
		{
			try 
			{ 
			    // maxRecords is forwarded exactly as given; the proxy performs no range check on
			    // it.
			    return Channel.QueryDatabaseLimited(cntx, set, qexpr, maxRecords).Select((ob) => { ob.StartAutoUpdating = true; return ob; }); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public long ConstraintQueryEntityCount(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints constraints, QueryExpresion qexpr)
		{
			try 
			{ 
			    // As with QueryEntityCount, 0 is also the result of a handled failure.
			    return Channel.ConstraintQueryEntityCount(cntx, set, constraints, qexpr); 
			} catch (Exception ex) { HandleError(ex); } return 0;
		}

		public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints[] cnstSets, QueryExpresion qexpr)
		{
			try 
			{ 
			    return Channel.ConstraintsFindMatches(cntx, set, cnstSets, qexpr); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public IEnumerable <EventCalendarShareCircle>ConstraintQuery(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints constraints, QueryExpresion qexpr)
		{
			try 
			{ 
			    // The constrained results are flagged lazily in the same way as QueryDatabase, one
			    // item at a time as they are enumerated.
			    return Channel.ConstraintQuery(cntx, set, constraints, qexpr).Select((ob) => { ob.StartAutoUpdating = true; return ob; }); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public IEnumerable <EventCalendarShareCircle>ConstraintQueryLimited(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
		{
			try 
			{ 
			    return Channel.ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords).Select((ob) => { ob.StartAutoUpdating = true; return ob; }); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public EventCalendar MaterializeEventCalendarRef(CallContext cntx, EventCalendarShareCircle entity)
		{
			try 
			{ 
			    // The referenced calendar is looked up through a shallow copy of entity. A null
			    // entity makes the ShallowCopy call throw, and that exception follows the same
			    // HandleError path as a service failure.
			    EventCalendar res = Channel.MaterializeEventCalendarRef(cntx, entity.ShallowCopy(false, false)); 
			// A null result is returned as null without any flag being set, and a non-null result
			// is flagged before it is returned.
			if (res != null) { res.StartAutoUpdating = true; }; 
			    return res; 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public UserAssociationType MaterializeUserAssociationTypeRef(CallContext cntx, EventCalendarShareCircle entity)
		{
			try 
			{ 
			    UserAssociationType res = Channel.MaterializeUserAssociationTypeRef(cntx, entity.ShallowCopy(false, false)); 
			if (res != null) { res.StartAutoUpdating = true; }; 
			    return res; 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public EventCalendarShareCircleSetConstraintsColl QuerySetConstraints(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, int max, string nextId)
		{
			try 
			{ 
			    // max and nextId are forwarded unchanged, and the returned collection is passed
			    // through as received.
			    return Channel.QuerySetConstraints(cntx, set, qexpr, max, nextId); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public EventCalendarShareCircle LoadEntityByKey(CallContext cntx, int _AssocTypeID, string _EventID)
		{
			try 
			{ 
			    // Looks up one share circle by the pair of key parts, for example _AssocTypeID 3
			    // with some _EventID, and flags a non-null result before returning it.
			    EventCalendarShareCircle res = Channel.LoadEntityByKey(cntx, _AssocTypeID, _EventID); 
			if (res != null) { res.StartAutoUpdating = true; }; 
			    return res; 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public EventCalendarShareCircle LoadEntityGraphRecurs(CallContext cntx, int _AssocTypeID, string _EventID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			try 
			{ 
			    // Unlike LoadEntityByKey, this returns the loaded graph exactly as received, with
			    // no StartAutoUpdating flag set on it.
			    return Channel.LoadEntityGraphRecurs(cntx, _AssocTypeID, _EventID, excludedSets, futherDrillSets); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public List <EventCalendarShareCircle>LoadEntityByNature(CallContext cntx, int _AssocTypeID, string _EventID)
		{
			try 
			{ 
			    var res = Channel.LoadEntityByNature(cntx, _AssocTypeID, _EventID); 
			    // The null check passes a null service result back as null instead of handing it
			    // to Select. ToList then runs the lambda at once, so every item in the returned
			    // list is already flagged, unlike the deferred query methods.
			    return res == null ? null : res.Select((ob) => { ob.StartAutoUpdating = true; return ob; }).ToList(); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public TokenOptions GetNextSorterOps(CallContext cntx, List <QToken>sorters)
		{
			try 
			{ 
			    // Forwarded unchanged; the proxy only adds the shared error handling.
			    return Channel.GetNextSorterOps(cntx, sorters); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			try 
			{ 
			    return Channel.GetNextFilterOps(cntx, qexpr, tkstr); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		/// <summary>
		/// Called from every catch block in this class. With a handler, the exception is handed
		/// over and control returns to the catch, after which the caller returns its default.
		/// Without one, a new Exception carrying ex as InnerException is thrown, so the real cause
		/// is in InnerException. An exception thrown by the handler itself also reaches the caller.
		/// </summary>
		void HandleError(Exception ex)
		{
			if(DelHandleError != null) DelHandleError(ex);
			else throw new Exception("server exception", ex);
		}
	}

	/// <summary>
	/// Client for IEventTypeService2 that uses the same forwarding and error pattern. Event types
	/// are keyed by a single int _ID, and this contract has no constraint-query methods but adds
	/// navigation from an event type to its calendars.
	/// </summary>
	public class EventTypeServiceProxy: ClientBase<IEventTypeService2>, IEventTypeService2
	{
		/// <summary>
		/// Error sink for this proxy instance only; setting it on one proxy does not affect any
		/// other proxy.
		/// </summary>
		public Action<Exception> DelHandleError = null;

		/// <summary>
		/// Relies on a client endpoint configuration named "HTTP", like the share-circle proxy.
		/// </summary>
		public EventTypeServiceProxy()
		    : base("HTTP")
		{}

		public EventTypeServiceProxy(string svcConfig)
		    : base(svcConfig)
		{}

		public EventTypeServiceProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
		    : base(binding, remoteAddress)
		{}

		public EventTypeSet GetSetInfo(CallContext cntx, string filter)
		{
			try 
			{ 
			    return Channel.GetSetInfo(cntx, filter); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public ChangeOpResults <EventTypeUpdateResult>AddOrUpdateEntities(CallContext cntx, EventTypeSet set, EventType[] entities)
		{
			try 
			{ 
			    return Channel.AddOrUpdateEntities(cntx, set, entities); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public void EnqueueNewOrUpdateEntities(CallContext cntx, EventTypeSet set, EventType[] entities)
		{
			try 
			{ 
			    Channel.EnqueueNewOrUpdateEntities(cntx, set, entities); 
			} catch (Exception ex) { HandleError(ex); } 
		}

		public OperationResults DeleteEntities(CallContext cntx, EventTypeSet set, EventType[] entities)
		{
			try 
			{ 
			    return Channel.DeleteEntities(cntx, set, entities); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public EventTypePageBlock NextPageBlock(CallContext cntx, EventTypeSet set, QueryExpresion qexpr, EventType prevlast)
		{
			try 
			{ prevlast = prevlast != null ? prevlast.ShallowCopy(false, false) : null; 
			    return Channel.NextPageBlock(cntx, set, qexpr, prevlast); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public IEnumerable <EventType>GetPageItems(CallContext cntx, EventTypeSet set, QueryExpresion qexpr, EventType prevlast)
		{
			try 
			{ prevlast = prevlast != null ? prevlast.ShallowCopy(false, false) : null; 
			    return Channel.GetPageItems(cntx, set, qexpr, prevlast).Select((ob) => { ob.StartAutoUpdating = true; return ob; }); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public long QueryEntityCount(CallContext cntx, EventTypeSet set, QueryExpresion qexpr)
		{
			try 
			{ 
			    return Channel.QueryEntityCount(cntx, set, qexpr); 
			} catch (Exception ex) { HandleError(ex); } return 0;
		}

		public IEnumerable <EventType>QueryDatabase(CallContext cntx, EventTypeSet set, QueryExpresion qexpr)
		{
			try 
			{ 
			    return Channel.QueryDatabase(cntx, set, qexpr).Select((ob) => { ob.StartAutoUpdating = true; return ob; }); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public IEnumerable <EventType>QueryDatabaseLimited(CallContext cntx, EventTypeSet set, QueryExpresion qexpr, int maxRecords)
		{
			try 
			{ 
			    return Channel.QueryDatabaseLimited(cntx, set, qexpr, maxRecords).Select((ob) => { ob.StartAutoUpdating = true; return ob; }); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public EventCalendarSet MaterializeEventCalendars(CallContext cntx, EventType entity)
		{
			try 
			{ 
			    // Sends a shallow copy of entity and returns the EventCalendarSet as received,
			    // with nothing flagged. A null entity fails in ShallowCopy and ends in
			    // HandleError.
			    return Channel.MaterializeEventCalendars(cntx, entity.ShallowCopy(false, false)); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public IEnumerable <EventCalendar>MaterializeAllEventCalendars(CallContext cntx, EventType entity)
		{
			try 
			{ 
			    // ShallowCopy runs immediately, before the channel call. Each calendar in the
			    // result is then flagged lazily as the caller enumerates it.
			    return Channel.MaterializeAllEventCalendars(cntx, entity.ShallowCopy(false, false)).Select((ob) => { ob.StartAutoUpdating = true; return ob; }); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public EventType LoadEntityByKey(CallContext cntx, int _ID)
		{
			try 
			{ 
			    // For example, _ID 5 returns that event type with StartAutoUpdating set, while a
			    // null result is passed back unflagged.
			    EventType res = Channel.LoadEntityByKey(cntx, _ID); 
			if (res != null) { res.StartAutoUpdating = true; }; 
			    return res; 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public EventType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			try 
			{ 
			    // The graph comes back unflagged, as in the share-circle proxy.
			    return Channel.LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public List <EventType>LoadEntityByNature(CallContext cntx, int _ID)
		{
			try 
			{ 
			    var res = Channel.LoadEntityByNature(cntx, _ID); 
			    // The list is built eagerly, so flags are already set when it is returned, and a
			    // null service result stays null.
			    return res == null ? null : res.Select((ob) => { ob.StartAutoUpdating = true; return ob; }).ToList(); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public TokenOptions GetNextSorterOps(CallContext cntx, List <QToken>sorters)
		{
			try 
			{ 
			    return Channel.GetNextSorterOps(cntx, sorters); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			try 
			{ 
			    // tkstr and qexpr go to the service unchanged, and the returned options are passed
			    // through.
			    return Channel.GetNextFilterOps(cntx, qexpr, tkstr); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		/// <summary>
		/// Same rule as in the other proxies: when a handler is set the exception is swallowed and
		/// the caller returns its default, otherwise it is wrapped and thrown.
		/// </summary>
		void HandleError(Exception ex)
		{
			if(DelHandleError != null) DelHandleError(ex);
			else throw new Exception("server exception", ex);
		}
	}

	/// <summary>
	/// Client for IMemberCallbackService2 with the same forwarding and error handling. Callbacks
	/// are keyed by four strings, _ChannelID, _HubID, _ApplicationID and _UserID, which every keyed
	/// method forwards in that order.
	/// </summary>
	public class MemberCallbackServiceProxy: ClientBase<IMemberCallbackService2>, IMemberCallbackService2
	{
		/// <summary>
		/// Error sink for this proxy instance; leaving it null makes every failure throw "server
		/// exception".
		/// </summary>
		public Action<Exception> DelHandleError = null;

		public MemberCallbackServiceProxy()
		    : base("HTTP")
		{}

		public MemberCallbackServiceProxy(string svcConfig)
		    : base(svcConfig)
		{}

		/// <summary>
		/// Takes an explicit binding and address, so no configuration entry is needed for this
		/// proxy.
		/// </summary>
		public MemberCallbackServiceProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
		    : base(binding, remoteAddress)
		{}

		public MemberCallbackSet GetSetInfo(CallContext cntx, string filter)
		{
			try 
			{ 
			    return Channel.GetSetInfo(cntx, filter); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public ChangeOpResults <MemberCallbackUpdateResult>AddOrUpdateEntities(CallContext cntx, MemberCallbackSet set, MemberCallback[] entities)
		{
			try 
			{ 
			    return Channel.AddOrUpdateEntities(cntx, set, entities); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public void EnqueueNewOrUpdateEntities(CallContext cntx, MemberCallbackSet set, MemberCallback[] entities)
		{
			try 
			{ 
			    Channel.EnqueueNewOrUpdateEntities(cntx, set, entities); 
			} catch (Exception ex) { HandleError(ex); } 
		}

		public OperationResults DeleteEntities(CallContext cntx, MemberCallbackSet set, MemberCallback[] entities)
		{
			try 
			{ 
			    return Channel.DeleteEntities(cntx, set, entities); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public MemberCallbackPageBlock NextPageBlock(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr, MemberCallback prevlast)
		{
			try 
			{ prevlast = prevlast != null ? prevlast.ShallowCopy(false, false) : null; 
			    return Channel.NextPageBlock(cntx, set, qexpr, prevlast); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public IEnumerable <MemberCallback>GetPageItems(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr, MemberCallback prevlast)
		{
			try 
			{ prevlast = prevlast != null ? prevlast.ShallowCopy(false, false) : null; 
			    // Flags are applied during enumeration rather than at return, so an unread result
			    // is never flagged.
			    return Channel.GetPageItems(cntx, set, qexpr, prevlast).Select((ob) => { ob.StartAutoUpdating = true; return ob; }); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public long QueryEntityCount(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr)
		{
			try 
			{ 
			    // A handled failure and an empty match both return 0.
			    return Channel.QueryEntityCount(cntx, set, qexpr); 
			} catch (Exception ex) { HandleError(ex); } return 0;
		}

		public IEnumerable <MemberCallback>QueryDatabase(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr)
		{
			try 
			{ 
			    return Channel.QueryDatabase(cntx, set, qexpr).Select((ob) => { ob.StartAutoUpdating = true; return ob; }); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public IEnumerable <MemberCallback>QueryDatabaseLimited(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr, int maxRecords)
		{
			try 
			{ 
			    return Channel.QueryDatabaseLimited(cntx, set, qexpr, maxRecords).Select((ob) => { ob.StartAutoUpdating = true; return ob; }); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public long ConstraintQueryEntityCount(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints constraints, QueryExpresion qexpr)
		{
			try 
			{ 
			    // Counts entities under the given constraints; 0 is also what a handled failure
			    // returns.
			    return Channel.ConstraintQueryEntityCount(cntx, set, constraints, qexpr); 
			} catch (Exception ex) { HandleError(ex); } return 0;
		}

		public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints[] cnstSets, QueryExpresion qexpr)
		{
			try 
			{ 
			    // cnstSets is forwarded as the caller built it, and the matching pointers come
			    // back unchanged.
			    return Channel.ConstraintsFindMatches(cntx, set, cnstSets, qexpr); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public IEnumerable <MemberCallback>ConstraintQuery(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints constraints, QueryExpresion qexpr)
		{
			try 
			{ 
			    return Channel.ConstraintQuery(cntx, set, constraints, qexpr).Select((ob) => { ob.StartAutoUpdating = true; return ob; }); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public IEnumerable <MemberCallback>ConstraintQueryLimited(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
		{
			try 
			{ 
			    // maxRecords is forwarded unchecked, and the returned items are flagged lazily as
			    // they are enumerated.
			    return Channel.ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords).Select((ob) => { ob.StartAutoUpdating = true; return ob; }); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public UserAppMember MaterializeUserAppMemberRef(CallContext cntx, MemberCallback entity)
		{
			try 
			{ 
			    // Resolves the member that this callback refers to, using a shallow copy of
			    // entity. A null entity ends in HandleError through ShallowCopy.
			    UserAppMember res = Channel.MaterializeUserAppMemberRef(cntx, entity.ShallowCopy(false, false)); 
			if (res != null) { res.StartAutoUpdating = true; }; 
			    return res; 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public MemberCallback LoadEntityByKey(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID)
		{
			try 
			{ 
			    // All four key strings are passed in a fixed order, so swapping two of them at a
			    // call site would query a different key. A non-null result is flagged before it is
			    // returned.
			    MemberCallback res = Channel.LoadEntityByKey(cntx, _ChannelID, _HubID, _ApplicationID, _UserID); 
			if (res != null) { res.StartAutoUpdating = true; }; 
			    return res; 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public MemberCallback LoadEntityGraphRecurs(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			try 
			{ 
			    // Returns the graph unflagged, with excludedSets and futherDrillSets forwarded
			    // unchanged.
			    return Channel.LoadEntityGraphRecurs(cntx, _ChannelID, _HubID, _ApplicationID, _UserID, excludedSets, futherDrillSets); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public List <MemberCallback>LoadEntityByNature(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID)
		{
			try 
			{ 
			    var res = Channel.LoadEntityByNature(cntx, _ChannelID, _HubID, _ApplicationID, _UserID); 
			    // Built eagerly with ToList, so every callback in the list is already flagged, and
			    // a null service result is returned as null.
			    return res == null ? null : res.Select((ob) => { ob.StartAutoUpdating = true; return ob; }).ToList(); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public TokenOptions GetNextSorterOps(CallContext cntx, List <QToken>sorters)
		{
			try 
			{ 
			    return Channel.GetNextSorterOps(cntx, sorters); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			try 
			{ 
			    // Passed through unchanged, returning null on a handled failure.
			    return Channel.GetNextFilterOps(cntx, qexpr, tkstr); 
			} catch (Exception ex) { HandleError(ex); } return null;
		}

		void HandleError(Exception ex)
		{
			// Same dispatch as the other proxies: the handler receives the original exception if
			// one is set, otherwise the exception is wrapped in "server exception" and thrown.
			if(DelHandleError != null) DelHandleError(ex);
			else throw new Exception("server exception", ex);
		}
	}
}
