/*
 * Three client proxies forward calls for user group types, user profiles and user profile types to
 * a remote service, using the channel that their ClientBase base opens. Each method passes its
 * arguments straight to the matching channel operation. Entities used as paging anchors or as the
 * source of a related lookup are first replaced by the result of ShallowCopy(false, false), and
 * most returned entities, single or in sequences, get StartAutoUpdating set to true. Every call is
 * wrapped so that any exception goes to the class's HandleError. HandleError either hands the
 * exception to the DelHandleError callback, after which the method returns null, zero or nothing,
 * or rethrows it wrapped.
 */
namespace GarreLix.RDB.Data.MembershipPlus {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Linq;
    using System.ServiceModel;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.IdentityModel;
    using System.Activities;
    using System.Activities.Expressions;
    using System.Activities.Statements;
    using System.Activities.XamlIntegration;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using TT=System.Tuple<string, string>;
    using RndTupl3 = System.Tuple<string, string, int>;
    using RndTupl4 = System.Tuple<System.Linq.Expressions.Expression<System.Func<UserGroupType, bool>>, System.Linq.Expressions.Expression<System.Func<UserGroupType, string>>, System.Linq.Expressions.Expression<System.Func<UserGroupType, string>>, System.Linq.Expressions.Expression<System.Func<UserGroupType, int>>>;
    using RndTupl3_ = System.Tuple<System.Linq.Expressions.Expression<System.Func<UserGroupType, bool>>, System.Linq.Expressions.Expression<System.Func<UserGroupType, System.ComponentModel.INotifyPropertyChanged>>, int>;
    using TokenMap = System.Collections.Generic.List<System.Tuple<object, string, System.Tuple<GarreLix.RDB.Data.MembershipPlus.QToken.RNumber, bool>>>;
    using SType = System.Type;
    
    /// <summary>
    /// Implements the service contract itself, so code written against IUserGroupTypeService2 can
    /// use this proxy directly. Each member forwards to Channel, which ClientBase builds from the
    /// endpoint chosen by the constructor.
    /// </summary>
    public class UserGroupTypeServiceProxy : System.ServiceModel.ClientBase<IUserGroupTypeService2>, IUserGroupTypeService2 {
        /// <summary>
        /// Optional error sink shared by every call on this instance. When it is null, failures
        /// throw an Exception with the message "server exception" that wraps the original. When it
        /// is set, it receives the original exception and the calling method returns its default,
        /// so callers must then expect null or 0 results.
        /// </summary>
        public Action<System.Exception> DelHandleError = null;

        /// <summary>
        /// ClientBase looks up the client endpoint configuration named "HTTP", so that entry has to
        /// exist in the application's configuration for this constructor to work.
        /// </summary>
        public UserGroupTypeServiceProxy() : 
                base("HTTP") {
        }
        
        /// <summary>
        /// svcConfig names a client endpoint configuration entry and is passed to ClientBase
        /// unchanged.
        /// </summary>
        public UserGroupTypeServiceProxy(string svcConfig) : 
                base(svcConfig) {
        }
        
        /// <summary>
        /// Builds the channel from an explicit binding and address instead of from configuration.
        /// </summary>
        public UserGroupTypeServiceProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        /// <summary>
        /// Returns the set description the service produces for the filter string, or null after a
        /// handled failure.
        /// </summary>
        public UserGroupTypeSet GetSetInfo(CallContext cntx, string filter) {
            try { return Channel.GetSetInfo(cntx, filter); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        public ChangeOpResults<UserGroupTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, UserGroupTypeSet set, UserGroupType[] entities) {
            try { return Channel.AddOrUpdateEntities(cntx, set, entities); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// Nothing is returned, so when DelHandleError is set a failure is visible only through
        /// that callback; the empty return in the catch just ends the method.
        /// </summary>
        public void EnqueueNewOrUpdateEntities(CallContext cntx, UserGroupTypeSet set, UserGroupType[] entities) {
            try { Channel.EnqueueNewOrUpdateEntities(cntx, set, entities); }
            catch (Exception ex) { HandleError(ex); return ; }
        }
        
        public OperationResults DeleteEntities(CallContext cntx, UserGroupTypeSet set, UserGroupType[] entities) {
            try { return Channel.DeleteEntities(cntx, set, entities); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// Fetches the page block that follows prevlast; a null prevlast is sent as null.
        /// </summary>
        public UserGroupTypePageBlock NextPageBlock(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr, UserGroupType prevlast) {
            try { 
				// The service receives the ShallowCopy(false, false) result instead of the
				// caller's entity. Only the local parameter is reassigned, so the caller's own
				// reference still points to its original object.
				if (prevlast != null)
				prevlast = prevlast.ShallowCopy(false, false);
				return Channel.NextPageBlock(cntx, set, qexpr, prevlast); 
			}
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        public IEnumerable<UserGroupType> GetPageItems(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr, UserGroupType prevlast) {
            try { 
				if (prevlast != null)
				prevlast = prevlast.ShallowCopy(false, false);
				// Select is deferred, so StartAutoUpdating is set on each item only as the
				// sequence is enumerated, again on every enumeration. That enumeration runs after
				// this try block has exited, so exceptions raised during it bypass HandleError. If
				// the channel returns null, Select throws ArgumentNullException inside the try and
				// the call ends in HandleError.
				return Channel.GetPageItems(cntx, set, qexpr, prevlast).Select(d =>{d.StartAutoUpdating = true; return d;}); 
			}
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// Returns 0 after a handled failure, which a caller cannot tell apart from a query that
        /// matched nothing. For example, with DelHandleError set, a result of 0 may mean the
        /// service call threw.
        /// </summary>
        public long QueryEntityCount(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr) {
            try { return Channel.QueryEntityCount(cntx, set, qexpr); }
            catch (Exception ex) { HandleError(ex); return 0; }
        }
        
        /// <summary>
        /// Same deferred flagging as GetPageItems, applied to the full query result.
        /// </summary>
        public IEnumerable<UserGroupType> QueryDatabase(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr) {
            try { return Channel.QueryDatabase(cntx, set, qexpr).Select(d =>{d.StartAutoUpdating = true; return d;}); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// maxRecords is not checked here; the value goes to the service as given.
        /// </summary>
        public IEnumerable<UserGroupType> QueryDatabaseLimited(CallContext cntx, UserGroupTypeSet set, QueryExpresion qexpr, int maxRecords) {
            try { return Channel.QueryDatabaseLimited(cntx, set, qexpr, maxRecords).Select(d =>{d.StartAutoUpdating = true; return d;}); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// Unlike the paging methods, entity is dereferenced without a null check. A null entity
        /// therefore raises NullReferenceException inside the try and is reported through
        /// HandleError like a service failure. The returned set object is not flagged for
        /// auto-updating.
        /// </summary>
        public UserGroupSet MaterializeUserGroups(CallContext cntx, UserGroupType entity) {
            try { return Channel.MaterializeUserGroups(cntx, entity.ShallowCopy(false, false)); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// Sends the same ShallowCopy as MaterializeUserGroups, then flags each returned UserGroup
        /// lazily as the sequence is enumerated.
        /// </summary>
        public IEnumerable<UserGroup> MaterializeAllUserGroups(CallContext cntx, UserGroupType entity) {
            try { return Channel.MaterializeAllUserGroups(cntx, entity.ShallowCopy(false, false)).Select(d =>{d.StartAutoUpdating = true; return d;}); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// User group types are keyed by an int. A null result is returned as is, and only a
        /// non-null entity gets StartAutoUpdating set.
        /// </summary>
        public UserGroupType LoadEntityByKey(CallContext cntx, int _ID) {
            try { var d_ = Channel.LoadEntityByKey(cntx, _ID);
			if (d_ != null) d_.StartAutoUpdating = true;
			return d_; }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// Returns the graph rooted at _ID exactly as received, without setting StartAutoUpdating
        /// as LoadEntityByKey does. The excludedSets and futherDrillSets arrays go to the service
        /// unchanged.
        /// </summary>
        public UserGroupType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) {
            try { return Channel.LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets); }
            catch (Exception ex) { HandleError(ex); return null; }
        }

        /// <summary>
        /// ToList runs the flagging at once and inside the try, so every returned item already has
        /// StartAutoUpdating set to true, and an exception while flagging goes to HandleError. A
        /// null channel result becomes a null list. For example, three returned items give a
        /// three-item list, each flagged once.
        /// </summary>
        public List<UserGroupType> LoadEntityByNature(CallContext cntx, int _ID) {
            try { var d_ = Channel.LoadEntityByNature(cntx, _ID);
			return d_ == null ? null : d_.Select(d =>{d.StartAutoUpdating = true; return d;}).ToList(); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// Sends the current sorter tokens and returns the service's TokenOptions, or null after a
        /// handled failure.
        /// </summary>
        public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters) {
            try { return Channel.GetNextSorterOps(cntx, sorters); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// Sends the partial query expression and token string and returns the service's
        /// TokenOptions, or null after a handled failure.
        /// </summary>
        public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr) {
            try { return Channel.GetNextFilterOps(cntx, qexpr, tkstr); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        

		/// <summary>
		/// Called only from catch blocks. With a handler set, control returns to the catch, which
		/// then returns the method's default value, and an exception thrown by the handler itself
		/// propagates to the caller. Without a handler, the original exception becomes the
		/// InnerException of a new plain Exception. Catch clauses that filter by type therefore see
		/// Exception rather than, for example, a FaultException.
		/// </summary>
		private void HandleError(Exception ex)
		{
			if (DelHandleError != null) DelHandleError(ex);
			else throw new Exception("server exception", ex);
		}
		
    }
}
namespace GarreLix.RDB.Data.MembershipPlus {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Linq;
    using System.ServiceModel;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.IdentityModel;
    using System.Activities;
    using System.Activities.Expressions;
    using System.Activities.Statements;
    using System.Activities.XamlIntegration;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using TT=System.Tuple<string, string>;
    using RndTupl3 = System.Tuple<string, string, int>;
    using RndTupl4 = System.Tuple<System.Linq.Expressions.Expression<System.Func<UserProfile, bool>>, System.Linq.Expressions.Expression<System.Func<UserProfile, string>>, System.Linq.Expressions.Expression<System.Func<UserProfile, string>>, System.Linq.Expressions.Expression<System.Func<UserProfile, int>>>;
    using RndTupl3_ = System.Tuple<System.Linq.Expressions.Expression<System.Func<UserProfile, bool>>, System.Linq.Expressions.Expression<System.Func<UserProfile, System.ComponentModel.INotifyPropertyChanged>>, int>;
    using TokenMap = System.Collections.Generic.List<System.Tuple<object, string, System.Tuple<GarreLix.RDB.Data.MembershipPlus.QToken.RNumber, bool>>>;
    using SType = System.Type;
    
    /// <summary>
    /// Same forwarding and error pattern as UserGroupTypeServiceProxy, for entities keyed by long.
    /// It adds operations for constraint-based queries, for loading the entities a profile refers
    /// to, and for reading or writing a stored binary or string value by key.
    /// </summary>
    public class UserProfileServiceProxy : System.ServiceModel.ClientBase<IUserProfileService2>, IUserProfileService2 {
        /// <summary>
        /// Set per instance; assigning it on another proxy has no effect on this one.
        /// </summary>
        public Action<System.Exception> DelHandleError = null;

        /// <summary>
        /// Uses the same "HTTP" endpoint configuration entry as the other proxies.
        /// </summary>
        public UserProfileServiceProxy() : 
                base("HTTP") {
        }
        
        public UserProfileServiceProxy(string svcConfig) : 
                base(svcConfig) {
        }
        
        public UserProfileServiceProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public UserProfileSet GetSetInfo(CallContext cntx, string filter) {
            try { return Channel.GetSetInfo(cntx, filter); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        public ChangeOpResults<UserProfileUpdateResult> AddOrUpdateEntities(CallContext cntx, UserProfileSet set, UserProfile[] entities) {
            try { return Channel.AddOrUpdateEntities(cntx, set, entities); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        public void EnqueueNewOrUpdateEntities(CallContext cntx, UserProfileSet set, UserProfile[] entities) {
            try { Channel.EnqueueNewOrUpdateEntities(cntx, set, entities); }
            catch (Exception ex) { HandleError(ex); return ; }
        }
        
        public OperationResults DeleteEntities(CallContext cntx, UserProfileSet set, UserProfile[] entities) {
            try { return Channel.DeleteEntities(cntx, set, entities); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// The anchor is handled as in the other NextPageBlock methods: null passes through, and
        /// otherwise its ShallowCopy is sent.
        /// </summary>
        public UserProfilePageBlock NextPageBlock(CallContext cntx, UserProfileSet set, QueryExpresion qexpr, UserProfile prevlast) {
            try { 
				if (prevlast != null)
				prevlast = prevlast.ShallowCopy(false, false);
				return Channel.NextPageBlock(cntx, set, qexpr, prevlast); 
			}
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        public IEnumerable<UserProfile> GetPageItems(CallContext cntx, UserProfileSet set, QueryExpresion qexpr, UserProfile prevlast) {
            try { 
				if (prevlast != null)
				prevlast = prevlast.ShallowCopy(false, false);
				// The item flagging is deferred, so it runs only when the caller enumerates the
				// result, outside the try.
				return Channel.GetPageItems(cntx, set, qexpr, prevlast).Select(d =>{d.StartAutoUpdating = true; return d;}); 
			}
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// Returns 0 after a handled failure, just like a genuinely empty result.
        /// </summary>
        public long QueryEntityCount(CallContext cntx, UserProfileSet set, QueryExpresion qexpr) {
            try { return Channel.QueryEntityCount(cntx, set, qexpr); }
            catch (Exception ex) { HandleError(ex); return 0; }
        }
        
        public IEnumerable<UserProfile> QueryDatabase(CallContext cntx, UserProfileSet set, QueryExpresion qexpr) {
            try { return Channel.QueryDatabase(cntx, set, qexpr).Select(d =>{d.StartAutoUpdating = true; return d;}); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        public IEnumerable<UserProfile> QueryDatabaseLimited(CallContext cntx, UserProfileSet set, QueryExpresion qexpr, int maxRecords) {
            try { return Channel.QueryDatabaseLimited(cntx, set, qexpr, maxRecords).Select(d =>{d.StartAutoUpdating = true; return d;}); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// Also yields 0 after a handled failure, so a zero count here is ambiguous in the same way
        /// as QueryEntityCount.
        /// </summary>
        public long ConstraintQueryEntityCount(CallContext cntx, UserProfileSet set, UserProfileSetConstraints constraints, QueryExpresion qexpr) {
            try { return Channel.ConstraintQueryEntityCount(cntx, set, constraints, qexpr); }
            catch (Exception ex) { HandleError(ex); return 0; }
        }
        
        /// <summary>
        /// Sends an array of constraint sets and returns the service's ConstraintsPtr array
        /// unchanged. These results are not entities, so nothing is flagged.
        /// </summary>
        public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserProfileSet set, UserProfileSetConstraints[] cnstSets, QueryExpresion qexpr) {
            try { return Channel.ConstraintsFindMatches(cntx, set, cnstSets, qexpr); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// Applies the same deferred StartAutoUpdating flagging as QueryDatabase, to the result
        /// constrained by constraints and qexpr.
        /// </summary>
        public IEnumerable<UserProfile> ConstraintQuery(CallContext cntx, UserProfileSet set, UserProfileSetConstraints constraints, QueryExpresion qexpr) {
            try { return Channel.ConstraintQuery(cntx, set, constraints, qexpr).Select(d =>{d.StartAutoUpdating = true; return d;}); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// maxRecords is forwarded unchecked, and flagging stays deferred until enumeration.
        /// </summary>
        public IEnumerable<UserProfile> ConstraintQueryLimited(CallContext cntx, UserProfileSet set, UserProfileSetConstraints constraints, QueryExpresion qexpr, int maxRecords) {
            try { return Channel.ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords).Select(d =>{d.StartAutoUpdating = true; return d;}); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// Each Materialize…Ref method sends the ShallowCopy of entity and flags the single
        /// returned object only when it is not null. A null entity fails inside the try and goes to
        /// HandleError.
        /// </summary>
        public Application_ MaterializeApplication_Ref(CallContext cntx, UserProfile entity) {
            try { var d_ = Channel.MaterializeApplication_Ref(cntx, entity.ShallowCopy(false, false));
			if (d_ != null) d_.StartAutoUpdating = true;
			return d_; }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        public UserProfileType MaterializeUserProfileTypeRef(CallContext cntx, UserProfile entity) {
            try { var d_ = Channel.MaterializeUserProfileTypeRef(cntx, entity.ShallowCopy(false, false));
			if (d_ != null) d_.StartAutoUpdating = true;
			return d_; }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        public User MaterializeUserRef(CallContext cntx, UserProfile entity) {
            try { var d_ = Channel.MaterializeUserRef(cntx, entity.ShallowCopy(false, false));
			if (d_ != null) d_.StartAutoUpdating = true;
			return d_; }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// max and nextId go to the service unchanged, and the returned collection is not flagged.
        /// </summary>
        public UserProfileSetConstraintsColl QuerySetConstraints(CallContext cntx, UserProfileSet set, QueryExpresion qexpr, int max, string nextId) {
            try { return Channel.QuerySetConstraints(cntx, set, qexpr, max, nextId); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// Profiles are keyed by a long, unlike the int keys of the other two proxies.
        /// </summary>
        public UserProfile LoadEntityByKey(CallContext cntx, long _ID) {
            try { var d_ = Channel.LoadEntityByKey(cntx, _ID);
			if (d_ != null) d_.StartAutoUpdating = true;
			return d_; }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// Returns the graph unflagged, as in the other LoadEntityGraphRecurs methods.
        /// </summary>
        public UserProfile LoadEntityGraphRecurs(CallContext cntx, long _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) {
            try { return Channel.LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets); }
            catch (Exception ex) { HandleError(ex); return null; }
        }

        /// <summary>
        /// Looks profiles up by the three given strings; the results are flagged eagerly through
        /// ToList, and a null result stays null.
        /// </summary>
        public List<UserProfile> LoadEntityByNature(CallContext cntx, string _PropName, string _ApplicationID, string _UserID) {
            try { var d_ = Channel.LoadEntityByNature(cntx, _PropName, _ApplicationID, _UserID);
			return d_ == null ? null : d_.Select(d =>{d.StartAutoUpdating = true; return d;}).ToList(); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// Returns the bytes as received. The result is null when the service returns null and also
        /// after a handled failure, and the two cases cannot be told apart.
        /// </summary>
        public byte[] LoadEntityBinaryValue(CallContext cntx, long _ID) {
            try { return Channel.LoadEntityBinaryValue(cntx, _ID); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// data is sent as given, including null or an empty array. Because nothing is returned, a
        /// failure shows only through DelHandleError or the wrapped exception.
        /// </summary>
        public void UpdateEntityBinaryValue(CallContext cntx, long _ID, byte[] data) {
            try { Channel.UpdateEntityBinaryValue(cntx, _ID, data); }
            catch (Exception ex) { HandleError(ex); return ; }
        }
        
        /// <summary>
        /// String counterpart of LoadEntityBinaryValue, with the same ambiguity of a null result.
        /// </summary>
        public string LoadEntityStringValue(CallContext cntx, long _ID) {
            try { return Channel.LoadEntityStringValue(cntx, _ID); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// String counterpart of UpdateEntityBinaryValue; data is forwarded unchecked.
        /// </summary>
        public void UpdateEntityStringValue(CallContext cntx, long _ID, string data) {
            try { Channel.UpdateEntityStringValue(cntx, _ID, data); }
            catch (Exception ex) { HandleError(ex); return ; }
        }
        
        public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters) {
            try { return Channel.GetNextSorterOps(cntx, sorters); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr) {
            try { return Channel.GetNextFilterOps(cntx, qexpr, tkstr); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        

		/// <summary>
		/// Same handling as the other proxies: the callback if one is set, otherwise a wrapped
		/// "server exception".
		/// </summary>
		private void HandleError(Exception ex)
		{
			if (DelHandleError != null) DelHandleError(ex);
			else throw new Exception("server exception", ex);
		}
		
    }
}
namespace GarreLix.RDB.Data.MembershipPlus {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Linq;
    using System.ServiceModel;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.IdentityModel;
    using System.Activities;
    using System.Activities.Expressions;
    using System.Activities.Statements;
    using System.Activities.XamlIntegration;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using TT=System.Tuple<string, string>;
    using RndTupl3 = System.Tuple<string, string, int>;
    using RndTupl4 = System.Tuple<System.Linq.Expressions.Expression<System.Func<UserProfileType, bool>>, System.Linq.Expressions.Expression<System.Func<UserProfileType, string>>, System.Linq.Expressions.Expression<System.Func<UserProfileType, string>>, System.Linq.Expressions.Expression<System.Func<UserProfileType, int>>>;
    using RndTupl3_ = System.Tuple<System.Linq.Expressions.Expression<System.Func<UserProfileType, bool>>, System.Linq.Expressions.Expression<System.Func<UserProfileType, System.ComponentModel.INotifyPropertyChanged>>, int>;
    using TokenMap = System.Collections.Generic.List<System.Tuple<object, string, System.Tuple<GarreLix.RDB.Data.MembershipPlus.QToken.RNumber, bool>>>;
    using SType = System.Type;
    
    /// <summary>
    /// Same forwarding and error pattern for profile types, keyed by int, with lookups of the
    /// profiles attached to a type.
    /// </summary>
    public class UserProfileTypeServiceProxy : System.ServiceModel.ClientBase<IUserProfileTypeService2>, IUserProfileTypeService2 {
        /// <summary>
        /// Independent of the DelHandleError fields on the other proxies.
        /// </summary>
        public Action<System.Exception> DelHandleError = null;

        public UserProfileTypeServiceProxy() : 
                base("HTTP") {
        }
        
        public UserProfileTypeServiceProxy(string svcConfig) : 
                base(svcConfig) {
        }
        
        public UserProfileTypeServiceProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public UserProfileTypeSet GetSetInfo(CallContext cntx, string filter) {
            try { return Channel.GetSetInfo(cntx, filter); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        public ChangeOpResults<UserProfileTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, UserProfileTypeSet set, UserProfileType[] entities) {
            try { return Channel.AddOrUpdateEntities(cntx, set, entities); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        public void EnqueueNewOrUpdateEntities(CallContext cntx, UserProfileTypeSet set, UserProfileType[] entities) {
            try { Channel.EnqueueNewOrUpdateEntities(cntx, set, entities); }
            catch (Exception ex) { HandleError(ex); return ; }
        }
        
        public OperationResults DeleteEntities(CallContext cntx, UserProfileTypeSet set, UserProfileType[] entities) {
            try { return Channel.DeleteEntities(cntx, set, entities); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// A null anchor passes through, and otherwise its ShallowCopy is sent.
        /// </summary>
        public UserProfileTypePageBlock NextPageBlock(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr, UserProfileType prevlast) {
            try { 
				if (prevlast != null)
				prevlast = prevlast.ShallowCopy(false, false);
				return Channel.NextPageBlock(cntx, set, qexpr, prevlast); 
			}
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        public IEnumerable<UserProfileType> GetPageItems(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr, UserProfileType prevlast) {
            try { 
				if (prevlast != null)
				prevlast = prevlast.ShallowCopy(false, false);
				return Channel.GetPageItems(cntx, set, qexpr, prevlast).Select(d =>{d.StartAutoUpdating = true; return d;}); 
			}
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// Returns 0 after a handled failure.
        /// </summary>
        public long QueryEntityCount(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr) {
            try { return Channel.QueryEntityCount(cntx, set, qexpr); }
            catch (Exception ex) { HandleError(ex); return 0; }
        }
        
        public IEnumerable<UserProfileType> QueryDatabase(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr) {
            try { return Channel.QueryDatabase(cntx, set, qexpr).Select(d =>{d.StartAutoUpdating = true; return d;}); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        public IEnumerable<UserProfileType> QueryDatabaseLimited(CallContext cntx, UserProfileTypeSet set, QueryExpresion qexpr, int maxRecords) {
            try { return Channel.QueryDatabaseLimited(cntx, set, qexpr, maxRecords).Select(d =>{d.StartAutoUpdating = true; return d;}); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// Sends the ShallowCopy of entity; a null entity fails inside the try and goes to
        /// HandleError. The returned set is not flagged.
        /// </summary>
        public UserProfileSet MaterializeUserProfiles(CallContext cntx, UserProfileType entity) {
            try { return Channel.MaterializeUserProfiles(cntx, entity.ShallowCopy(false, false)); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// Each returned UserProfile is flagged lazily as the sequence is enumerated, outside the
        /// try.
        /// </summary>
        public IEnumerable<UserProfile> MaterializeAllUserProfiles(CallContext cntx, UserProfileType entity) {
            try { return Channel.MaterializeAllUserProfiles(cntx, entity.ShallowCopy(false, false)).Select(d =>{d.StartAutoUpdating = true; return d;}); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        /// <summary>
        /// A null result is returned as is, and only a non-null entity is flagged.
        /// </summary>
        public UserProfileType LoadEntityByKey(CallContext cntx, int _ID) {
            try { var d_ = Channel.LoadEntityByKey(cntx, _ID);
			if (d_ != null) d_.StartAutoUpdating = true;
			return d_; }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        public UserProfileType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) {
            try { return Channel.LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets); }
            catch (Exception ex) { HandleError(ex); return null; }
        }

        /// <summary>
        /// Looks types up by the three given strings; ToList flags every item at once, and a null
        /// result stays null.
        /// </summary>
        public List<UserProfileType> LoadEntityByNature(CallContext cntx, string _ClrType, string _SerializationProvider, string _SerializeType) {
            try { var d_ = Channel.LoadEntityByNature(cntx, _ClrType, _SerializationProvider, _SerializeType);
			return d_ == null ? null : d_.Select(d =>{d.StartAutoUpdating = true; return d;}).ToList(); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters) {
            try { return Channel.GetNextSorterOps(cntx, sorters); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        
        public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr) {
            try { return Channel.GetNextFilterOps(cntx, qexpr, tkstr); }
            catch (Exception ex) { HandleError(ex); return null; }
        }
        

		/// <summary>
		/// Same handling as the HandleError methods of the other two proxies.
		/// </summary>
		private void HandleError(Exception ex)
		{
			if (DelHandleError != null) DelHandleError(ex);
			else throw new Exception("server exception", ex);
		}
		
    }
}
