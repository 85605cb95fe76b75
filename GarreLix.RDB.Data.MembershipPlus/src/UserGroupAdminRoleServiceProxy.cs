/*
 * Client-side WCF proxy for the UserGroupAdminRole service; it implements
 * IUserGroupAdminRoleService2 by forwarding each call to ClientBase's Channel. Each operation
 * catches any exception and passes it to HandleError, which calls the DelHandleError delegate if
 * one is set and otherwise throws a wrapping Exception. When the delegate absorbs a failure, the
 * operation returns null, 0L or nothing. Returned UserGroupAdminRole, Role and UserGroup entities
 * get StartAutoUpdating set to true, and outgoing paging anchors and reference sources are sent as
 * their ShallowCopy(false, false) result. Records are addressed by the pair of a string GroupID
 * and an int RoleID.
 */
using GarreLix.RDB.Data.MembershipPlus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus 
{

/// <summary>
/// UserGroupAdminRoleService version 2.0 : Client Service Proxy for WCF server UserGroupAdminRoleService .
/// </summary>
public class UserGroupAdminRoleServiceProxy : ClientBase<GarreLix.RDB.Data.MembershipPlus.IUserGroupAdminRoleService2>, GarreLix.RDB.Data.MembershipPlus.IUserGroupAdminRoleService2
{

    /// <summary>
    /// Binds to the client endpoint configuration named "HTTP" in the application's WCF
    /// configuration.
    /// </summary>
    public UserGroupAdminRoleServiceProxy() : base("HTTP") { }

    /// <summary>
    /// svcConfig names the endpoint configuration that ClientBase loads instead of "HTTP".
    /// </summary>
    public UserGroupAdminRoleServiceProxy(string svcConfig) : base(svcConfig) { }
    
    /// <summary>
    ///  C'tor that is useful for testing modules 
    /// </summary>
    /// <param name="binding"></param>
    /// <param name="remoteAddress"></param>
    public UserGroupAdminRoleServiceProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
        : base(binding, remoteAddress)
    {}

    // Generic Forwarding to channel (and handling of Fault exceptions) ----------------------------------------
    
    public Action<Exception> DelHandleError = null;
       
    /// <summary>
    /// Get Meta-Information about set and its container 
    /// </summary>
    public GarreLix.RDB.Data.MembershipPlus.UserGroupAdminRoleSet GetSetInfo(CallContext cntx, string filter)
    {
        // HandleError reads DelHandleError at the moment of failure, so assigning the delegate
        // after construction takes effect from the next failing call onward.
        try
        {
            return Channel.GetSetInfo(cntx, filter);
        }
        catch (Exception ex)
        {
            // null here means the delegate handled a failure; without a delegate this line is
            // never reached.
            HandleError(ex); return null;
        }
        
    }
    
    public GarreLix.RDB.Data.MembershipPlus.ChangeOpResults<GarreLix.RDB.Data.MembershipPlus.UserGroupAdminRoleUpdateResult> AddOrUpdateEntities(CallContext cntx, GarreLix.RDB.Data.MembershipPlus.UserGroupAdminRoleSet set, UserGroupAdminRole[] entities)
    {
        try
        {
            return Channel.AddOrUpdateEntities(cntx, set, entities);
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }
    
    public void EnqueueNewOrUpdateEntities(CallContext cntx, GarreLix.RDB.Data.MembershipPlus.UserGroupAdminRoleSet set, UserGroupAdminRole[] entities)
    {
        try
        {
            Channel.EnqueueNewOrUpdateEntities(cntx, set, entities);
        }
        catch (Exception ex)
        {
            // A failed enqueue is silent to the caller once a delegate absorbs it, because there
            // is no result to inspect.
            HandleError(ex);
        }
    }
    
    public GarreLix.RDB.Data.MembershipPlus.OperationResults DeleteEntities(CallContext cntx, GarreLix.RDB.Data.MembershipPlus.UserGroupAdminRoleSet set, UserGroupAdminRole[] entities)
    {
        try
        {
            return Channel.DeleteEntities(cntx, set, entities);
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }
    
    public GarreLix.RDB.Data.MembershipPlus.UserGroupAdminRolePageBlock NextPageBlock(CallContext cntx,GarreLix.RDB.Data.MembershipPlus.UserGroupAdminRoleSet set, QueryExpresion qexpr, UserGroupAdminRole prevlast)
    {
        try
        {
            // The anchor is replaced by its ShallowCopy(false, false) result before sending; a
            // null prevlast is sent as null.
            if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);
            return Channel.NextPageBlock(cntx, set, qexpr, prevlast);
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }
    
    public IEnumerable<GarreLix.RDB.Data.MembershipPlus.UserGroupAdminRole> GetPageItems(CallContext cntx, GarreLix.RDB.Data.MembershipPlus.UserGroupAdminRoleSet set, QueryExpresion qexpr, UserGroupAdminRole prevlast)
    {
        try
        {
            if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);
            // The flagging Select runs only as the caller enumerates, so exceptions raised during
            // enumeration happen after this try has returned.
            return Channel.GetPageItems(cntx, set, qexpr, prevlast).Select(d => { d.StartAutoUpdating = true; return d; });
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }
    
    public long QueryEntityCount(CallContext cntx, UserGroupAdminRoleSet set, QueryExpresion qexpr)
    {
        try
        {
            return Channel.QueryEntityCount(cntx,set, qexpr);
        }
        catch (Exception ex)
        {
            // A handled failure yields 0L, which cannot be told apart from a count of zero
            // matches.
            HandleError(ex); return 0L;
        }
        
    }
    
    public IEnumerable<UserGroupAdminRole> QueryDatabase(CallContext cntx, UserGroupAdminRoleSet set, QueryExpresion qexpr)
    {
        try
        {
            return Channel.QueryDatabase(cntx,set, qexpr).Select(d => { d.StartAutoUpdating = true; return d; });
        }
        catch (Exception ex)
        {
            HandleError(ex); return  null;
        }
        
    }
    
    public IEnumerable<UserGroupAdminRole> QueryDatabaseLimited(CallContext cntx, UserGroupAdminRoleSet set,QueryExpresion qexpr, int maxRecords)
    {
        try
        {
            // maxRecords goes to the service unchanged.
            return Channel.QueryDatabaseLimited(cntx,set, qexpr,maxRecords).Select(d => { d.StartAutoUpdating = true; return d; });
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }
    
    public long ConstraintQueryEntityCount(CallContext cntx, UserGroupAdminRoleSet set, GarreLix.RDB.Data.MembershipPlus.UserGroupAdminRoleSetConstraints constraints, QueryExpresion qexpr)
    {
        try
        {
            return Channel.ConstraintQueryEntityCount(cntx, set, constraints, qexpr);
        }
        catch (Exception ex)
        {
            HandleError(ex); return 0L;
        }
        
    }
    
    public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserGroupAdminRoleSet set, GarreLix.RDB.Data.MembershipPlus.UserGroupAdminRoleSetConstraints[] cnstSets, QueryExpresion qexpr)
    {
        try
        {
            // The cnstSets array is sent as given; the returned ConstraintsPtr array comes back
            // without further processing.
            return Channel.ConstraintsFindMatches(cntx, set, cnstSets, qexpr);
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }
    
    public IEnumerable<UserGroupAdminRole> ConstraintQuery(CallContext cntx, UserGroupAdminRoleSet set, GarreLix.RDB.Data.MembershipPlus.UserGroupAdminRoleSetConstraints constraints, QueryExpresion qexpr)
    {
        try
        {
            return Channel.ConstraintQuery(cntx, set, constraints, qexpr).Select(d => { d.StartAutoUpdating = true; return d; });
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
    }
    
    public IEnumerable<UserGroupAdminRole> ConstraintQueryLimited(CallContext cntx, UserGroupAdminRoleSet set, GarreLix.RDB.Data.MembershipPlus.UserGroupAdminRoleSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
    {
        try
        {
            // Items are flagged lazily, one by one, as the returned sequence is read.
            return Channel.ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords).Select(d => { d.StartAutoUpdating = true; return d; }
             );
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }
    /// <summary>
    /// Get Role:The Role record referenced by the entity
    /// </summary>
    public Role MaterializeRoleRef(CallContext cntx, UserGroupAdminRole entity)
    {
        try
        {
            // A null entity makes ShallowCopy throw NullReferenceException here, which HandleError
            // treats like any server error.
            Role ret = Channel.MaterializeRoleRef(cntx, entity.ShallowCopy(false, false));
            if (ret != null) ret.StartAutoUpdating = true;
            return ret;
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }
    /// <summary>
    /// Get UserGroup:The UserGroup record referenced by the entity
    /// </summary>
    public UserGroup MaterializeUserGroupRef(CallContext cntx, UserGroupAdminRole entity)
    {
        try
        {
            // A UserGroup is flagged only when the service returned one.
            UserGroup ret = Channel.MaterializeUserGroupRef(cntx, entity.ShallowCopy(false, false));
            if (ret != null) ret.StartAutoUpdating = true;
            return ret;
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }      
    /// <summary>
    /// Return a constraint collection based on distinct values with optional counts
    /// </summary>
    public UserGroupAdminRoleSetConstraintsColl QuerySetConstraints(CallContext cntx, UserGroupAdminRoleSet set, QueryExpresion qexpr, int max, string nextId)
    {
        try
        {
            return Channel.QuerySetConstraints(cntx, set, qexpr, max, nextId);
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }  
    
    #region  LoadEntityMethods 
    /// <summary>
    /// Load the table record with provided GroupID and RoleID field values . 
    /// </summary>
    public UserGroupAdminRole LoadEntityByKey(CallContext cntx, string _GroupID, int _RoleID)
    {
        try
        {
            // Both parts of the key are sent together; the returned record is flagged before
            // return.
            UserGroupAdminRole d = Channel.LoadEntityByKey(cntx, _GroupID, _RoleID);
            if (d != null) d.StartAutoUpdating = true;
            return d;
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }
    /// <summary>
    /// Load the table record with all entities in the graph (recursively) with provided GroupID and RoleID field values . Sets with relation in 'excludedSets' are not expanded.
    /// </summary>
    public UserGroupAdminRole LoadEntityGraphRecurs(CallContext cntx, string _GroupID, int _RoleID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
    {
        try
        {
            // The graph root is returned as received, without setting StartAutoUpdating.
            return Channel.LoadEntityGraphRecurs(cntx, _GroupID, _RoleID, excludedSets, futherDrillSets);
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }    
    
    /// <summary>
    /// Load a UserGroupAdminRole table entity by secondary index .:Lookup by GroupID&RoleID 
    /// </summary>
    public List<UserGroupAdminRole> LoadEntityByNature(CallContext cntx,string _GroupID , int _RoleID ) 
    {
        try
        {
            var qret = Channel.LoadEntityByNature(cntx, _GroupID , _RoleID );
            // The early return keeps Select from throwing on a null result from the service.
            if (qret == null) 
                return null;
            // ToList forces every item to be flagged before the list is returned.
            return qret.Select(d => { d.StartAutoUpdating = true; return d; }).ToList();
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }            
   
    #endregion
    #region Token Operations
    
    /// <summary>
    /// Get Sorter Serial Tokens (which can be persisted in URL ) for next Filter with given direction.
    /// </summary>
    /// <param name="sorters"></param>
    /// <returns></returns>
    public TokenOptions GetNextSorterOps(CallContext cntx,List<QToken> sorters)
    {
        try
        {
            return Channel.GetNextSorterOps(cntx, sorters);
        }
        catch (Exception ex)
        {
            HandleError(ex);
            // Reached only after DelHandleError has handled the failure.
            return null;
        }
        
    }
 
    /// <summary>
    /// predict one step ahead most effective next filter criterion opttoionsthat a user can choose next.Options are supplied as opaque serial tokens (which can be persisted in URL ). The token can be parsed client side and can be simple or composite ;for use client can build filters in both cases.
    /// </summary>
    public TokenOptions GetNextFilterOps(CallContext cntx,QueryExpresion qexpr, string tkstr)
    {
        try
        {
            // qexpr and tkstr are forwarded untouched; any parsing of the token string happens in
            // the service.
            return Channel.GetNextFilterOps(cntx,qexpr, tkstr);
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }
    
    #endregion



    /// <summary>
    /// With no delegate, the original exception is wrapped under the message "server exception" and
    /// thrown, and the caller must inspect InnerException to see the WCF or fault exception. With a
    /// delegate, the exception stops there.
    /// </summary>
    private void HandleError (Exception ex)
    {
        if (DelHandleError != null)
            DelHandleError(ex);
        else
            throw new Exception("server exception",ex);
    }

}

}
