/*
 * Wraps a WCF client channel for role entities and routes each service call through a try/catch
 * that hands any failure to HandleError. HandleError either reports the failure to DelHandleError,
 * after which the method returns null or 0, or rethrows it wrapped. Besides set queries, paging
 * and reference lookups, the proxy forwards calls for a role's related sets, its tree structure
 * and its description text. Many methods mark returned entities with StartAutoUpdating. Tree
 * results come back as EntityAbs<Role> nodes whose DataBehind holds the role, and hierarchy
 * results are walked by setupTreeNode so that every node gets marked.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Linq;
using System.Collections.Generic;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus {
	public class RoleServiceProxy : System.ServiceModel.ClientBase <IRoleService2>, IRoleService2 {
		/// <summary>
		/// When null, HandleError throws to the caller. When set, the callback receives the
		/// exception and the failing method returns null, 0 or nothing.
		/// </summary>
		public Action<Exception> DelHandleError  = null;

		/// <summary>
		/// Binds to the client endpoint configuration named "HTTP".
		/// </summary>
		public RoleServiceProxy(): base("HTTP") {
		}

		public RoleServiceProxy(string svcConfig): base(svcConfig) {
		}

		public RoleServiceProxy(Binding binding, EndpointAddress remoteAddress): base(binding, remoteAddress) {
		}

		public RoleSet GetSetInfo(CallContext cntx, string filter) {
			try{ return Channel.GetSetInfo(cntx, filter); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public ChangeOpResults<RoleUpdateResult> AddOrUpdateEntities(CallContext cntx, RoleSet set, Role[] entities) {
			try{ return Channel.AddOrUpdateEntities(cntx, set, entities); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public void EnqueueNewOrUpdateEntities(CallContext cntx, RoleSet set, Role[] entities) {
			try{  Channel.EnqueueNewOrUpdateEntities(cntx, set, entities); }
			catch(Exception e){ HandleError(e); } 
		}

		public OperationResults DeleteEntities(CallContext cntx, RoleSet set, Role[] entities) {
			try{ return Channel.DeleteEntities(cntx, set, entities); }
			catch(Exception e){ HandleError(e); return null;} 
		}


		public RolePageBlock NextPageBlock(CallContext cntx, RoleSet set, QueryExpresion qexpr, Role prevlast) { 
			// Only a non-null prevlast is replaced by ShallowCopy(false, false) before sending; a
			// null prevlast goes through unchanged.
			try{ if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);  return Channel.NextPageBlock(cntx, set, qexpr, prevlast); }
			catch(Exception e){ HandleError(e); return null;} 
		}
			   
		public IEnumerable<Role> GetPageItems(CallContext cntx, RoleSet set, QueryExpresion qexpr, Role prevlast) { 
			// StartAutoUpdating is set only as the caller enumerates the lazy Select, not before
			// this method returns. A null channel result makes Select throw inside the try, so it
			// reaches HandleError.
			try{ if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);  return (Channel.GetPageItems(cntx, set, qexpr, prevlast)).Select(d => { d.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		/// <summary>
		/// Returns 0 after a handled failure, the same value as a query that matched nothing.
		/// </summary>
		public long QueryEntityCount(CallContext cntx, RoleSet set, QueryExpresion qexpr) { 
			try{ return Channel.QueryEntityCount(cntx, set, qexpr); }
			catch(Exception e){ HandleError(e); return 0;} 
		}

		public IEnumerable<Role> QueryDatabase(CallContext cntx, RoleSet set, QueryExpresion qexpr) { 
			try{ return (Channel.QueryDatabase(cntx, set, qexpr)).Select(d => { d.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public IEnumerable<Role> QueryDatabaseLimited(CallContext cntx, RoleSet set, QueryExpresion qexpr, int maxRecords) { 
			try{ return (Channel.QueryDatabaseLimited(cntx, set, qexpr, maxRecords)).Select(d => { d.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public long ConstraintQueryEntityCount(CallContext cntx, RoleSet set, RoleSetConstraints constraints, QueryExpresion qexpr) { 
			try{ return Channel.ConstraintQueryEntityCount(cntx, set, constraints, qexpr); }
			catch(Exception e){ HandleError(e); return 0;} 
		}

		public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, RoleSet set, RoleSetConstraints[] cnstSets, QueryExpresion qexpr) { 
			try{ return Channel.ConstraintsFindMatches(cntx, set, cnstSets, qexpr); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public IEnumerable<Role> ConstraintQuery(CallContext cntx, RoleSet set, RoleSetConstraints constraints, QueryExpresion qexpr) { 
			try{ return (Channel.ConstraintQuery(cntx, set, constraints, qexpr)).Select(d => { d.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public IEnumerable<Role> ConstraintQueryLimited(CallContext cntx, RoleSet set, RoleSetConstraints constraints, QueryExpresion qexpr, int maxRecords) { 
			try{ return (Channel.ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords)).Select(d => { d.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public Application_ MaterializeApplication_Ref(CallContext cntx, Role entity) { 
			try{ Application_  d =  Channel.MaterializeApplication_Ref(cntx, entity.ShallowCopy(false, false));  
				if (d != null) d.StartAutoUpdating = true;
				return d; }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public Role MaterializeUpperRef(CallContext cntx, Role entity) { 
			// A null result is returned without being marked. A null entity fails at ShallowCopy
			// inside the try and goes to HandleError.
			try{ Role  d =  Channel.MaterializeUpperRef(cntx, entity.ShallowCopy(false, false));  
				if (d != null) d.StartAutoUpdating = true;
				return d; }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public RoleSetConstraintsColl QuerySetConstraints(CallContext cntx, RoleSet set, QueryExpresion qexpr, int max, string nextId) { 
			try{ return Channel.QuerySetConstraints(cntx, set, qexpr, max, nextId); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public RoleSet MaterializeRoles(CallContext cntx, Role entity) { 
			// Returns the RoleSet result as it comes, with no StartAutoUpdating step. The matching
			// MaterializeAllRoles call fetches the entities themselves and marks them lazily.
			try{ return Channel.MaterializeRoles(cntx, entity.ShallowCopy(false, false)); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public IEnumerable<Role> MaterializeAllRoles(CallContext cntx, Role entity) { 
			// Each item is marked only when enumerated. A null result from the channel makes
			// Select throw inside the try, and that exception is then passed to HandleError.
			try{ return (Channel.MaterializeAllRoles(cntx, entity.ShallowCopy(false, false))).Select(d => { d.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public UserGroupAdminRoleSet MaterializeUserGroupAdminRoles(CallContext cntx, Role entity) { 
			try{ return Channel.MaterializeUserGroupAdminRoles(cntx, entity.ShallowCopy(false, false)); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public IEnumerable<UserGroupAdminRole> MaterializeAllUserGroupAdminRoles(CallContext cntx, Role entity) { 
			try{ return (Channel.MaterializeAllUserGroupAdminRoles(cntx, entity.ShallowCopy(false, false))).Select(d => { d.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public UsersInRoleSet MaterializeUsersInRoles(CallContext cntx, Role entity) { 
			try{ return Channel.MaterializeUsersInRoles(cntx, entity.ShallowCopy(false, false)); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public IEnumerable<UsersInRole> MaterializeAllUsersInRoles(CallContext cntx, Role entity) { 
			try{ return (Channel.MaterializeAllUsersInRoles(cntx, entity.ShallowCopy(false, false))).Select(d => { d.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public UsersRoleHistorySet MaterializeUsersRoleHistorys(CallContext cntx, Role entity) { 
			try{ return Channel.MaterializeUsersRoleHistorys(cntx, entity.ShallowCopy(false, false)); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public IEnumerable<UsersRoleHistory> MaterializeAllUsersRoleHistorys(CallContext cntx, Role entity) { 
			try{ return (Channel.MaterializeAllUsersRoleHistorys(cntx, entity.ShallowCopy(false, false))).Select(d => { d.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public Role LoadEntityByKey(CallContext cntx, int _ID)  {
			// Looks up by the int key _ID. A null result is returned without being marked.
			try{ Role  d  =  Channel.LoadEntityByKey(cntx, _ID); 
				if (d != null) d.StartAutoUpdating = true;
				return d; }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public Role LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)  {
			try{ return Channel.LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		/// <summary>
		/// _ParentID is nullable and is passed on as given. ToList marks every item before the
		/// method returns, and a null result from the channel stays null.
		/// </summary>
		public List<Role> LoadEntityByNature(CallContext cntx, string _RoleName, string _ApplicationID, int? _ParentID)  {
			try{ var res = Channel.LoadEntityByNature(cntx, _RoleName, _ApplicationID, _ParentID);  
  				return res == null ? null : (res.Select(d => { d.StartAutoUpdating = true; return d;} )).ToList(); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public IEnumerable<EntityAbs<Role>> LoadEntitySetRoots(CallContext cntx)  { 
			// Nodes carry the role in DataBehind, so the flag is set there rather than on the
			// node. As with the other Select calls, this happens only when the caller enumerates
			// the result.
			try{ return (Channel.LoadEntitySetRoots(cntx)).Select(d => { d.DataBehind.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public EntityAbs<Role> LoadEntityParent(CallContext cntx, EntityAbs<Role> node)  {
			// Unlike the entity methods, node is sent as given, without ShallowCopy. A null parent
			// is returned as null and is not marked.
			try{ EntityAbs<Role>  d  =  Channel.LoadEntityParent(cntx, node); 
				if (d != null) d.DataBehind.StartAutoUpdating = true;
				return d; }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public IEnumerable<EntityAbs<Role>> LoadEntityChildren(CallContext cntx,EntityAbs<Role> node)  { 
			try{ return (Channel.LoadEntityChildren(cntx, node)).Select(d => { d.DataBehind.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public EntityAbs<Role> LoadEntityFullHierarchyRecurs(CallContext cntx, Role entity) { 
			// Unlike the lazy Select methods, the whole returned tree is marked before this method
			// returns, because setupTreeNode walks it eagerly.
			try{ EntityAbs<Role> n = Channel.LoadEntityFullHierarchyRecurs(cntx, entity.ShallowCopy(false, false)); 
				if (n != null) setupTreeNode(n); 
				return n;}
			catch(Exception e){ HandleError(e); return null;} 
		}

		public EntityAbs<Role> LoadEntityHierarchyRecurs(CallContext cntx, Role entity, int uplev, int lowlev) { 
			// uplev and lowlev go to the service unchanged. Any returned tree is marked eagerly by
			// setupTreeNode, as in LoadEntityFullHierarchyRecurs.
			try{ EntityAbs<Role> n = Channel.LoadEntityHierarchyRecurs(cntx, entity.ShallowCopy(false, false), uplev, lowlev); 
				if (n != null) setupTreeNode(n); 
				return n;}
			catch(Exception e){ HandleError(e); return null;} 
		}

		/// <summary>
		/// Depth-first recursion that marks the node's DataBehind, then each child in ChildEntities
		/// in order. A null or empty ChildEntities ends that branch. For a root with two children,
		/// one of which has its own child, it makes four calls and marks all four roles.
		/// </summary>
		private void setupTreeNode(EntityAbs<Role> n)  {
			n.DataBehind.StartAutoUpdating = true; ;
			if (n.ChildEntities != null &&  n.ChildEntities.Count > 0) { 
				foreach (EntityAbs<Role> c in n.ChildEntities) setupTreeNode(c) ; } }

		/// <summary>
		/// The description text is read by _ID alone, apart from the entity itself. The method
		/// returns null after a handled failure.
		/// </summary>
		public string LoadEntityDescription(CallContext cntx, int _ID) {
			try { return Channel.LoadEntityDescription(cntx, _ID); }
			catch (Exception ex ) { HandleError(ex); return null;}
		}

		/// <summary>
		/// Nothing is returned, so with DelHandleError set a failed update is visible only through
		/// the callback.
		/// </summary>
		public void UpdateEntityDescription(CallContext cntx, int _ID, string data) {
			try { Channel.UpdateEntityDescription(cntx, _ID, data); }
			catch (Exception ex ) {HandleError(ex); }
		}

		public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters) {
			try{ return Channel.GetNextSorterOps(cntx, sorters); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr) {
			try{ return Channel.GetNextFilterOps(cntx, qexpr, tkstr); }
			catch(Exception e){ HandleError(e); return null;} 
		}
		/// <summary>
		/// When DelHandleError is set, it is called and the calling method then returns its default
		/// value. Otherwise this throws a new Exception with the message "server exception", whose
		/// InnerException holds the original error.
		/// </summary>
		private void HandleError(Exception ex) {
			if (DelHandleError != null)  DelHandleError(ex);
			else throw new Exception ("server exception", ex);
		}
	}
}
