/*
 * A WCF client proxy for the UsersInRole service: each public method forwards its arguments to the
 * matching operation on the channel that ClientBase opens, inside a try/catch that hands any
 * exception to HandleError. The shared DelHandleError field decides what a failure yields: when it
 * is set, the method returns null, or 0 for counts; when it is null, HandleError throws a wrapping
 * exception. Query, materialize and key-load results get StartAutoUpdating = true, while paging
 * anchors and materialize sources are sent as shallow copies.
 */
using GarreLix.RDB.Data.MembershipPlus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
namespace GarreLix.RDB.Data.MembershipPlus {
   // Service: UsersInRoleService2
   // Primary Key: _RoleID :++: _UserID
   // Defined on: UsersInRole

   #region 
   public class UsersInRoleServiceProxy : ClientBase<IUsersInRoleService2>, IUsersInRoleService2 {

      /// <summary>
      /// Left null, every failure reaches the caller as a System.Exception with message "server
      /// exception" and the original exception as InnerException. Once set, HandleError passes the
      /// exception to it, and unless the delegate throws, the failing method returns its default
      /// value, so callers must treat null or 0 as a possible failure.
      /// </summary>
      public Action<System.Exception> DelHandleError = null;

      // Constructors 
      //
      public UsersInRoleServiceProxy() : base("HTTP") { }
         
      /// <summary>
      /// svcConfig names an endpoint configuration; the parameterless constructor uses the one
      /// named "HTTP".
      /// </summary>
      public UsersInRoleServiceProxy(string svcConfig) : base(svcConfig) { }

      /// <summary>
      /// Builds the client from an explicit binding and address instead of an endpoint
      /// configuration name.
      /// </summary>
      public UsersInRoleServiceProxy(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
         : base(binding, remoteAddress) { }


      public UsersInRoleSet GetSetInfo(CallContext cntx,string filter){
         try {
            return this.Channel.GetSetInfo(cntx ,filter);
         }catch (System.Exception ex ){
            // Here and in every catch below, the statement after HandleError runs only when
            // DelHandleError is set, since otherwise HandleError throws.
            HandleError(ex);
            return null;
         }
      }

      public ChangeOpResults<UsersInRoleUpdateResult> AddOrUpdateEntities(CallContext cntx,UsersInRoleSet set,UsersInRole[] entities){
         try {
            return this.Channel.AddOrUpdateEntities(cntx ,set, entities);
         }catch (System.Exception ex ){
            HandleError(ex);
            return null;
         }
      }

      /// <summary>
      /// Has no return value, so when DelHandleError is set a failed enqueue is reported only
      /// through that delegate.
      /// </summary>
      public void EnqueueNewOrUpdateEntities(CallContext cntx,UsersInRoleSet set,UsersInRole[] entities){
         try {
             this.Channel.EnqueueNewOrUpdateEntities(cntx ,set, entities);
         }catch (System.Exception ex ){
            HandleError(ex);
         }
      }

    

      public OperationResults DeleteEntities(CallContext cntx, UsersInRoleSet set, UsersInRole[] entities){
         try {
            return this.Channel.DeleteEntities(cntx ,set,entities );
         }catch (System.Exception ex ){
            HandleError(ex);
            return null;
         }
      }
      // PageBlocks
      //
      public UsersInRolePageBlock NextPageBlock(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, UsersInRole prevlast) {
         try {
               // The previous page's last record is replaced by a shallow copy, so the channel
               // receives a new object rather than the caller's instance; a null anchor is
               // forwarded unchanged.
               if (prevlast != null)
                  prevlast = prevlast.ShallowCopy(false, false);

               // The block is returned as received; unlike GetPageItems, nothing here sets
               // StartAutoUpdating.
               return this.Channel.NextPageBlock(cntx, set, qexpr, prevlast);
            }
         catch (System.Exception ex) {
            HandleError(ex);
            return null;
         }
      }
      public IEnumerable<UsersInRole> GetPageItems(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, UsersInRole prevlast) {
         try {
            if (prevlast != null)
               prevlast = prevlast.ShallowCopy(false, false);

            // Select is deferred: StartAutoUpdating is set on each item only as the caller
            // enumerates it, after this method has returned and outside this try. If the channel
            // returns null, Select throws ArgumentNullException at once, and the catch routes it
            // to HandleError.
            return this.Channel.GetPageItems(cntx, set, qexpr, prevlast)
               .Select(d => { d.StartAutoUpdating = true; return d; });
         }catch (System.Exception ex) {
            HandleError(ex);
            return null;
         } 
      }

   public long QueryEntityCount(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr) {
      try {
         return this.Channel.QueryEntityCount(cntx,set,qexpr);
      }
      catch (System.Exception ex) {
         HandleError(ex);
         // A handled failure returns 0, the same value a query matching no rows gives.
         return 0; 
      } 
   }

   public IEnumerable<UsersInRole> QueryDatabase(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr) {
      try {
         // Same deferred marking as GetPageItems; the Limited and ConstraintQuery variants below
         // repeat it with their extra arguments.
         return this.Channel.QueryDatabase(cntx,set,qexpr)
         .Select(d => { d.StartAutoUpdating = true; return d; });
      }
      catch (System.Exception ex) {
         HandleError(ex);
         return null; 
      } 
   }

   public IEnumerable<UsersInRole> QueryDatabaseLimited(CallContext cntx, UsersInRoleSet set, QueryExpresion qexpr, int maxRecords) {
      try {
         return this.Channel.QueryDatabaseLimited(cntx,set,qexpr, maxRecords)
         .Select(d => { d.StartAutoUpdating = true; return d; });
      }
      catch (System.Exception ex) {
         HandleError(ex);
         return null; 
      } 
   }


   public long ConstraintQueryEntityCount(CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints constraints,QueryExpresion qexpr) {
      try {
         return this.Channel.ConstraintQueryEntityCount(cntx,set, constraints, qexpr);
      }
      catch (System.Exception ex) {
         HandleError(ex);
         return 0; 
      } 
   }


   public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints[] cnstSets, QueryExpresion qexpr) {
      try {
         return this.Channel.ConstraintsFindMatches(cntx,set, cnstSets, qexpr);
      }
      catch (System.Exception ex) {
         HandleError(ex);
         return null; 
      } 
   }

   public IEnumerable<UsersInRole> ConstraintQuery(CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints constraints, QueryExpresion qexpr) {
      try {
         return this.Channel.ConstraintQuery(cntx,set, constraints, qexpr)
         .Select(d => { d.StartAutoUpdating = true; return d; });
      }
      catch (System.Exception ex) {
         HandleError(ex);
         return null; 
      } 
   }

   public IEnumerable<UsersInRole> ConstraintQueryLimited(CallContext cntx, UsersInRoleSet set, UsersInRoleSetConstraints constraints, QueryExpresion qexpr, int maxRecords) {
      try {
         return this.Channel.ConstraintQueryLimited(cntx,set, constraints, qexpr, maxRecords)
         .Select(d => { d.StartAutoUpdating = true; return d; });
      }
      catch (System.Exception ex) {
         HandleError(ex);
         return null; 
      } 
   }


   public Role MaterializeRoleRef(CallContext cntx, UsersInRole entity) {
      try {
         // The entity is sent as a shallow copy; the returned Role is flagged only when non-null,
         // and a null result is passed back unchanged.
         var _res = this.Channel.MaterializeRoleRef(cntx,
                  entity.ShallowCopy(false,false));

         if(_res != null)
            _res.StartAutoUpdating = true;
          return _res;
      }
      catch (System.Exception ex) {
         HandleError(ex);
         return null; 
      } 
   }
   public User MaterializeUser_UserID(CallContext cntx, UsersInRole entity) {
      try {
         // Same copy-and-flag pattern as MaterializeRoleRef, returning a User;
         // MaterializeUser_AdminID below repeats it.
         var _res = this.Channel.MaterializeUser_UserID(cntx,
                  entity.ShallowCopy(false,false));

         if(_res != null)
            _res.StartAutoUpdating = true;
          return _res;
      }
      catch (System.Exception ex) {
         HandleError(ex);
         return null; 
      } 
   }
   public User MaterializeUser_AdminID(CallContext cntx, UsersInRole entity) {
      try {
         var _res = this.Channel.MaterializeUser_AdminID(cntx,
                  entity.ShallowCopy(false,false));

         if(_res != null)
            _res.StartAutoUpdating = true;
          return _res;
      }
      catch (System.Exception ex) {
         HandleError(ex);
         return null; 
      } 
   }




      public UsersInRoleSetConstraintsColl QuerySetConstraints(CallContext cntx, UsersInRoleSet set,QueryExpresion qexpr,int max, string nextId ){
         try {
            return this.Channel.QuerySetConstraints(cntx, set, qexpr,max, nextId);
         }
         catch (System.Exception ex) {
            HandleError(ex);
            return null;
         } 
      }

      // Native Key Service Methods & Other Natural Keys
      //
      public UsersInRole LoadEntityByKey(CallContext cntx, System.Int32 _RoleID, System.String _UserID) {
         try {
            // Loads by the composite key of _RoleID and _UserID; a null result is returned without
            // being flagged.
            var _res = this.Channel.LoadEntityByKey(cntx, _RoleID, _UserID);
            if(_res != null) 
               _res.StartAutoUpdating = true;
            return _res;
         }
         catch (System.Exception ex) {
            HandleError(ex);
            return null;
         }
      }
   
      public UsersInRole LoadEntityGraphRecurs(CallContext cntx, System.Int32 _RoleID, System.String _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) {
         try {
         // Returns the entity graph as received; unlike LoadEntityByKey, nothing here sets
         // StartAutoUpdating.
         return this.Channel.LoadEntityGraphRecurs(cntx, _RoleID, _UserID, excludedSets, futherDrillSets);
         }
         catch (System.Exception ex) {
            HandleError(ex);
            return null;
         }
      }


      public List<UsersInRole> LoadEntityByNature(CallContext cntx, System.Int32 _RoleID, System.String _UserID) {
         try {
            var _res = this.Channel.LoadEntityByNature(cntx, _RoleID, _UserID);

            // Tests for null before Select and forces evaluation with ToList, so every item is
            // already flagged when the method returns, and a null from the service yields null
            // instead of an exception.
            return _res == null ? null : _res
               .Select(d => { d.StartAutoUpdating = true; return d;}).ToList();
         }
         catch (System.Exception ex) {
            HandleError(ex);
            return null;
         }
      }
      // QueryOps-Next

      public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters) {
         try {
            return this.Channel.GetNextSorterOps(cntx, sorters);
         }
         catch (System.Exception ex) {
            HandleError(ex);
            return null;
         }
      }
      public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr) {
         try {
            return this.Channel.GetNextFilterOps(cntx, qexpr, tkstr);
         }
         catch (System.Exception ex) {
            HandleError(ex);
            return null;
         }
      }

      /// <summary>
      /// Called only from the catch blocks. With no delegate it throws a new
      /// System.Exception("server exception") that keeps the caught exception as InnerException, so
      /// the original type and stack trace stay reachable.
      /// </summary>
      private void HandleError(System.Exception ex){
         if (DelHandleError != null)
            DelHandleError(ex);
         else
            throw new System.Exception("server exception", ex);
      }

   }
   #endregion
}
