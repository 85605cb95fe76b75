/*
 * A WCF client proxy for the UsersRoleHistory service, built like the UsersInRole proxy but keyed
 * by the single integer _ID. Each public method calls the same-named operation on ClientBase's
 * Channel inside a try/catch. On failure, HandleError either passes the exception to
 * DelHandleError, after which the method returns null or 0, or throws a wrapping exception when no
 * delegate is set. Entities from query, materialize and key or natural-key loads are flagged with
 * StartAutoUpdating, while paging anchors and materialize sources are sent as shallow copies.
 */
using GarreLix.RDB.Data.MembershipPlus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
namespace GarreLix.RDB.Data.MembershipPlus {
   // Service: UsersRoleHistoryService2
   // Primary Key: _ID
   // Defined on: UsersRoleHistory

   #region 
   public class UsersRoleHistoryServiceProxy : ClientBase<IUsersRoleHistoryService2>, IUsersRoleHistoryService2 {

      /// <summary>
      /// Read by HandleError on every failure. When null, failures reach the caller wrapped in a
      /// System.Exception("server exception"). When set, the delegate receives them and the caller
      /// gets null, 0 or, for the enqueue, nothing, unless the delegate throws.
      /// </summary>
      public Action<System.Exception> DelHandleError = null;

      // Constructors 
      //
      public UsersRoleHistoryServiceProxy() : base("HTTP") { }
         
      /// <summary>
      /// Uses the named endpoint configuration; the parameterless constructor picks the one named
      /// "HTTP".
      /// </summary>
      public UsersRoleHistoryServiceProxy(string svcConfig) : base(svcConfig) { }

      /// <summary>
      /// Takes the binding and endpoint address directly instead of a configuration name.
      /// </summary>
      public UsersRoleHistoryServiceProxy(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
         : base(binding, remoteAddress) { }


      public UsersRoleHistorySet GetSetInfo(CallContext cntx,string filter){
         try {
            return this.Channel.GetSetInfo(cntx ,filter);
         }catch (System.Exception ex ){
            // The return below runs only after DelHandleError has taken the exception; otherwise
            // HandleError has already thrown.
            HandleError(ex);
            return null;
         }
      }

      public ChangeOpResults<UsersRoleHistoryUpdateResult> AddOrUpdateEntities(CallContext cntx,UsersRoleHistorySet set,UsersRoleHistory[] entities){
         try {
            return this.Channel.AddOrUpdateEntities(cntx ,set, entities);
         }catch (System.Exception ex ){
            HandleError(ex);
            return null;
         }
      }

      public void EnqueueNewOrUpdateEntities(CallContext cntx,UsersRoleHistorySet set,UsersRoleHistory[] entities){
         try {
             this.Channel.EnqueueNewOrUpdateEntities(cntx ,set, entities);
         }catch (System.Exception ex ){
            // Being void, a failed enqueue under a set DelHandleError is visible to the caller
            // only through that delegate.
            HandleError(ex);
         }
      }

    

      public OperationResults DeleteEntities(CallContext cntx, UsersRoleHistorySet set, UsersRoleHistory[] entities){
         try {
            return this.Channel.DeleteEntities(cntx ,set,entities );
         }catch (System.Exception ex ){
            HandleError(ex);
            return null;
         }
      }
      // PageBlocks
      //
      public UsersRoleHistoryPageBlock NextPageBlock(CallContext cntx, UsersRoleHistorySet set, QueryExpresion qexpr, UsersRoleHistory prevlast) {
         try {
               // A non-null previous-last record is swapped for a shallow copy before the call, so
               // the channel never receives the caller's own instance.
               if (prevlast != null)
                  prevlast = prevlast.ShallowCopy(false, false);

               // The page block comes back as received, without any StartAutoUpdating marking.
               return this.Channel.NextPageBlock(cntx, set, qexpr, prevlast);
            }
         catch (System.Exception ex) {
            HandleError(ex);
            return null;
         }
      }
      public IEnumerable<UsersRoleHistory> GetPageItems(CallContext cntx, UsersRoleHistorySet set, QueryExpresion qexpr, UsersRoleHistory prevlast) {
         try {
            if (prevlast != null)
               prevlast = prevlast.ShallowCopy(false, false);

            // Flags items lazily: the Select runs as the caller enumerates, so marking happens
            // after this method returns and outside its try. A null from the channel makes Select
            // throw ArgumentNullException immediately, and that is caught and handled.
            return this.Channel.GetPageItems(cntx, set, qexpr, prevlast)
               .Select(d => { d.StartAutoUpdating = true; return d; });
         }catch (System.Exception ex) {
            HandleError(ex);
            return null;
         } 
      }

   public long QueryEntityCount(CallContext cntx, UsersRoleHistorySet set, QueryExpresion qexpr) {
      try {
         return this.Channel.QueryEntityCount(cntx,set,qexpr);
      }
      catch (System.Exception ex) {
         HandleError(ex);
         // 0 stands for both a handled failure and an empty match.
         return 0; 
      } 
   }

   public IEnumerable<UsersRoleHistory> QueryDatabase(CallContext cntx, UsersRoleHistorySet set, QueryExpresion qexpr) {
      try {
         // Same lazy flagging as GetPageItems; QueryDatabaseLimited and the two ConstraintQuery
         // methods repeat it.
         return this.Channel.QueryDatabase(cntx,set,qexpr)
         .Select(d => { d.StartAutoUpdating = true; return d; });
      }
      catch (System.Exception ex) {
         HandleError(ex);
         return null; 
      } 
   }

   public IEnumerable<UsersRoleHistory> QueryDatabaseLimited(CallContext cntx, UsersRoleHistorySet set, QueryExpresion qexpr, int maxRecords) {
      try {
         return this.Channel.QueryDatabaseLimited(cntx,set,qexpr, maxRecords)
         .Select(d => { d.StartAutoUpdating = true; return d; });
      }
      catch (System.Exception ex) {
         HandleError(ex);
         return null; 
      } 
   }


   public long ConstraintQueryEntityCount(CallContext cntx, UsersRoleHistorySet set, UsersRoleHistorySetConstraints constraints,QueryExpresion qexpr) {
      try {
         return this.Channel.ConstraintQueryEntityCount(cntx,set, constraints, qexpr);
      }
      catch (System.Exception ex) {
         HandleError(ex);
         // As with QueryEntityCount, a handled failure also returns 0.
         return 0; 
      } 
   }


   public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UsersRoleHistorySet set, UsersRoleHistorySetConstraints[] cnstSets, QueryExpresion qexpr) {
      try {
         return this.Channel.ConstraintsFindMatches(cntx,set, cnstSets, qexpr);
      }
      catch (System.Exception ex) {
         HandleError(ex);
         return null; 
      } 
   }

   public IEnumerable<UsersRoleHistory> ConstraintQuery(CallContext cntx, UsersRoleHistorySet set, UsersRoleHistorySetConstraints constraints, QueryExpresion qexpr) {
      try {
         return this.Channel.ConstraintQuery(cntx,set, constraints, qexpr)
         .Select(d => { d.StartAutoUpdating = true; return d; });
      }
      catch (System.Exception ex) {
         HandleError(ex);
         return null; 
      } 
   }

   public IEnumerable<UsersRoleHistory> ConstraintQueryLimited(CallContext cntx, UsersRoleHistorySet set, UsersRoleHistorySetConstraints constraints, QueryExpresion qexpr, int maxRecords) {
      try {
         return this.Channel.ConstraintQueryLimited(cntx,set, constraints, qexpr, maxRecords)
         .Select(d => { d.StartAutoUpdating = true; return d; });
      }
      catch (System.Exception ex) {
         HandleError(ex);
         return null; 
      } 
   }


   public Role MaterializeRoleRef(CallContext cntx, UsersRoleHistory entity) {
      try {
         // Copies the entity shallowly before sending it, and flags the returned Role only when
         // the service returned one.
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
   public User MaterializeUser_UserID(CallContext cntx, UsersRoleHistory entity) {
      try {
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
   /// <summary>
   /// Same pattern as the two materialize methods above, also returning a User.
   /// </summary>
   public User MaterializeUser_OperatorID(CallContext cntx, UsersRoleHistory entity) {
      try {
         var _res = this.Channel.MaterializeUser_OperatorID(cntx,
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




      public UsersRoleHistorySetConstraintsColl QuerySetConstraints(CallContext cntx, UsersRoleHistorySet set,QueryExpresion qexpr,int max, string nextId ){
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
      public UsersRoleHistory LoadEntityByKey(CallContext cntx, System.Int32 _ID) {
         try {
            // The single integer _ID is the whole primary key here; a null result is returned
            // unflagged.
            var _res = this.Channel.LoadEntityByKey(cntx, _ID);
            if(_res != null) 
               _res.StartAutoUpdating = true;
            return _res;
         }
         catch (System.Exception ex) {
            HandleError(ex);
            return null;
         }
      }
   
      public UsersRoleHistory LoadEntityGraphRecurs(CallContext cntx, System.Int32 _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) {
         try {
         // Returned as received, so the root of the loaded graph does not get StartAutoUpdating.
         return this.Channel.LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
         }
         catch (System.Exception ex) {
            HandleError(ex);
            return null;
         }
      }


      /// <summary>
      /// Looks up by the combination of _ChangeDate, _RoleID and _UserID and returns a list, so
      /// several history entries can match.
      /// </summary>
      public List<UsersRoleHistory> LoadEntityByNature(CallContext cntx, System.DateTime _ChangeDate, System.Int32 _RoleID, System.String _UserID) {
         try {
            var _res = this.Channel.LoadEntityByNature(cntx, _ChangeDate, _RoleID, _UserID);

            // Null is checked before Select, and ToList runs it eagerly, so all items are flagged
            // before the method returns and a null reply yields null.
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
      /// <summary>
      /// Like GetNextSorterOps above, returns the service's TokenOptions unchanged, or null after a
      /// handled failure.
      /// </summary>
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
      /// Reached only from the catch blocks. Without a delegate it throws a new
      /// System.Exception("server exception") whose InnerException is the caught one, which also
      /// ends the calling method.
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
