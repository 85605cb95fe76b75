/*
 * Client-side WCF proxy for the UserDetail service: each operation of IUserDetailService2 is
 * forwarded unchanged to the channel that ClientBase opens, inside a try/catch that sends any
 * exception to HandleError. HandleError either hands the exception to the caller-supplied
 * DelHandleError delegate or rethrows it wrapped. With no delegate, every failure surfaces as an
 * exception; with a delegate, the method falls through to a null, 0L or empty result. Entities
 * returned by query and load calls get StartAutoUpdating set to true before the caller sees them.
 * Entities sent as paging anchors or reference sources are replaced with their ShallowCopy(false,
 * false) result first.
 */
using GarreLix.RDB.Data.MembershipPlus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus 
{

/// <summary>
/// UserDetailService version 2.0 : Client Service Proxy for WCF server UserDetailService .
/// </summary>
public class UserDetailServiceProxy : ClientBase<GarreLix.RDB.Data.MembershipPlus.IUserDetailService2>, GarreLix.RDB.Data.MembershipPlus.IUserDetailService2
{

    /// <summary>
    /// Binds to the client endpoint configuration named "HTTP" in the application's WCF
    /// configuration.
    /// </summary>
    public UserDetailServiceProxy() : base("HTTP") { }

    /// <summary>
    /// svcConfig is passed to ClientBase as the endpoint configuration name, for an endpoint
    /// configured under a name other than "HTTP".
    /// </summary>
    public UserDetailServiceProxy(string svcConfig) : base(svcConfig) { }
    
    /// <summary>
    ///  C'tor that is useful for testing modules 
    /// </summary>
    /// <param name="binding"></param>
    /// <param name="remoteAddress"></param>
    public UserDetailServiceProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
        : base(binding, remoteAddress)
    {}

    // Generic Forwarding to channel (and handling of Fault exceptions) ----------------------------------------
    
    public Action<Exception> DelHandleError = null;
       
    /// <summary>
    /// Get Meta-Information about set and its container 
    /// </summary>
    public GarreLix.RDB.Data.MembershipPlus.UserDetailSet GetSetInfo(CallContext cntx, string filter)
    {
        // Every operation below has the same shape: the call goes through ClientBase's Channel,
        // and any exception from it, communication or fault alike, is caught here rather than
        // reaching the caller directly.
        try
        {
            return Channel.GetSetInfo(cntx, filter);
        }
        catch (Exception ex)
        {
            // This return is reached only when DelHandleError is set and does not itself throw;
            // without a delegate HandleError throws, so null here stands for a failure the
            // delegate has already seen.
            HandleError(ex); return null;
        }
        
    }
    
    public GarreLix.RDB.Data.MembershipPlus.ChangeOpResults<GarreLix.RDB.Data.MembershipPlus.UserDetailUpdateResult> AddOrUpdateEntities(CallContext cntx, GarreLix.RDB.Data.MembershipPlus.UserDetailSet set, UserDetail[] entities)
    {
        try
        {
            // The entities array is sent as given, without the ShallowCopy step used for paging
            // anchors and reference lookups.
            return Channel.AddOrUpdateEntities(cntx, set, entities);
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }
    
    public void EnqueueNewOrUpdateEntities(CallContext cntx, GarreLix.RDB.Data.MembershipPlus.UserDetailSet set, UserDetail[] entities)
    {
        try
        {
            Channel.EnqueueNewOrUpdateEntities(cntx, set, entities);
        }
        catch (Exception ex)
        {
            // This operation returns nothing, so when DelHandleError absorbs a failure the caller
            // gets no sign of it from the call itself; only the delegate sees it.
            HandleError(ex);
        }
    }
    
    public GarreLix.RDB.Data.MembershipPlus.OperationResults DeleteEntities(CallContext cntx, GarreLix.RDB.Data.MembershipPlus.UserDetailSet set, UserDetail[] entities)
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
    
    public GarreLix.RDB.Data.MembershipPlus.UserDetailPageBlock NextPageBlock(CallContext cntx,GarreLix.RDB.Data.MembershipPlus.UserDetailSet set, QueryExpresion qexpr, UserDetail prevlast)
    {
        try
        {
            // prevlast is the anchor the service pages from; what is sent is the
            // ShallowCopy(false, false) result rather than the caller's instance, and a null
            // anchor is passed on as null.
            if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);
            return Channel.NextPageBlock(cntx, set, qexpr, prevlast);
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }
    
    public IEnumerable<GarreLix.RDB.Data.MembershipPlus.UserDetail> GetPageItems(CallContext cntx, GarreLix.RDB.Data.MembershipPlus.UserDetailSet set, QueryExpresion qexpr, UserDetail prevlast)
    {
        try
        {
            if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);
            // Select is lazy, so StartAutoUpdating is set on each item only as the caller
            // enumerates, and again on any re-enumeration. If the channel returns null, Select
            // throws ArgumentNullException, which is caught below and routed through HandleError
            // like any other failure.
            return Channel.GetPageItems(cntx, set, qexpr, prevlast).Select(d => { d.StartAutoUpdating = true; return d; });
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }
    
    public long QueryEntityCount(CallContext cntx, UserDetailSet set, QueryExpresion qexpr)
    {
        try
        {
            return Channel.QueryEntityCount(cntx,set, qexpr);
        }
        catch (Exception ex)
        {
            // With a delegate installed, a failed count comes back as 0L, which looks the same as
            // a query matching nothing.
            HandleError(ex); return 0L;
        }
        
    }
    
    public IEnumerable<UserDetail> QueryDatabase(CallContext cntx, UserDetailSet set, QueryExpresion qexpr)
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
    
    public IEnumerable<UserDetail> QueryDatabaseLimited(CallContext cntx, UserDetailSet set,QueryExpresion qexpr, int maxRecords)
    {
        try
        {
            // maxRecords is forwarded unchecked; the proxy applies no limit of its own.
            return Channel.QueryDatabaseLimited(cntx,set, qexpr,maxRecords).Select(d => { d.StartAutoUpdating = true; return d; });
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }
    
    public long ConstraintQueryEntityCount(CallContext cntx, UserDetailSet set, GarreLix.RDB.Data.MembershipPlus.UserDetailSetConstraints constraints, QueryExpresion qexpr)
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
    
    public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserDetailSet set, GarreLix.RDB.Data.MembershipPlus.UserDetailSetConstraints[] cnstSets, QueryExpresion qexpr)
    {
        try
        {
            return Channel.ConstraintsFindMatches(cntx, set, cnstSets, qexpr);
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }
    
    public IEnumerable<UserDetail> ConstraintQuery(CallContext cntx, UserDetailSet set, GarreLix.RDB.Data.MembershipPlus.UserDetailSetConstraints constraints, QueryExpresion qexpr)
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
    
    public IEnumerable<UserDetail> ConstraintQueryLimited(CallContext cntx, UserDetailSet set, GarreLix.RDB.Data.MembershipPlus.UserDetailSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
    {
        try
        {
            // Items are marked lazily as the returned sequence is read, the same as in the other
            // query methods.
            return Channel.ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords).Select(d => { d.StartAutoUpdating = true; return d; }
             );
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }
    /// <summary>
    /// Get Application_:The Application_ record referenced by the entity
    /// </summary>
    public Application_ MaterializeApplication_Ref(CallContext cntx, UserDetail entity)
    {
        try
        {
            // entity is dereferenced here for ShallowCopy, so a null entity raises
            // NullReferenceException inside the try and is handled the same way as a server
            // failure.
            Application_ ret = Channel.MaterializeApplication_Ref(cntx, entity.ShallowCopy(false, false));
            // The referenced record is flagged only when the service found one; a null result
            // passes through untouched.
            if (ret != null) ret.StartAutoUpdating = true;
            return ret;
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }
    /// <summary>
    /// Get User:The User record referenced by the entity
    /// </summary>
    public User MaterializeUserRef(CallContext cntx, UserDetail entity)
    {
        try
        {
            User ret = Channel.MaterializeUserRef(cntx, entity.ShallowCopy(false, false));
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
    public UserDetailSetConstraintsColl QuerySetConstraints(CallContext cntx, UserDetailSet set, QueryExpresion qexpr, int max, string nextId)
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
    /// Load the table record with provided ID field values . 
    /// </summary>
    public UserDetail LoadEntityByKey(CallContext cntx, string _ID)
    {
        try
        {
            UserDetail d = Channel.LoadEntityByKey(cntx, _ID);
            // The single record is flagged before return, unlike the graph root from
            // LoadEntityGraphRecurs below.
            if (d != null) d.StartAutoUpdating = true;
            return d;
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }
    /// <summary>
    /// Load the table record with all entities in the graph (recursively) with provided ID field values . Sets with relation in 'excludedSets' are not expanded.
    /// </summary>
    public UserDetail LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
    {
        try
        {
            // The graph root is returned exactly as received, with StartAutoUpdating left as the
            // service sent it.
            return Channel.LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }    
    
    /// <summary>
    /// Load a UserDetail table entity by secondary index .:Lookup by UserID&ApplicationID 
    /// </summary>
    public List<UserDetail> LoadEntityByNature(CallContext cntx,string _ApplicationID , string _UserID ) 
    {
        try
        {
            var qret = Channel.LoadEntityByNature(cntx, _ApplicationID , _UserID );
            // Without this check, Select on a null sequence would throw ArgumentNullException and
            // turn a plain null answer into a handled error.
            if (qret == null) 
                return null;
            // ToList runs the Select immediately, so every item is already flagged when the list
            // comes back, unlike the lazy sequences of the query methods.
            return qret.Select(d => { d.StartAutoUpdating = true; return d; }).ToList();
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }            
    
    /// <summary>
    /// Load the large object data of UserDetail::Description field.
    /// </summary>
    public string LoadEntityDescription(CallContext cntx, string _ID)
    {
        try
        {
            // The Description text is fetched by its own call keyed by _ID, not together with the
            // entity.
            return Channel.LoadEntityDescription(cntx, _ID);
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
       
    }              
    
    /// <summary>
    /// Upddate Description 
    /// </summary>
    public void UpdateEntityDescription(CallContext cntx, string _ID, string data)
    {
        try
        {
            Channel.UpdateEntityDescription(cntx, _ID, data);
        }
        catch (Exception ex)
        {
            HandleError(ex);           
        }
        
    }
    
    /// <summary>
    /// Load the Binary Data of UserDetail::Photo field.
    /// </summary>
    public byte[] LoadEntityPhoto(CallContext cntx, string _ID)
    {
        try
        {
            return Channel.LoadEntityPhoto(cntx, _ID);
        }
        catch (Exception ex)
        {
            HandleError(ex); return null;
        }
        
    }           
    
    /// <summary>
    /// Upddate Photo 
    /// </summary>
    public void UpdateEntityPhoto(CallContext cntx, string _ID,DateTime? _PhotoLastModified, string _PhotoMime, byte[] data)
    {
        try
        {
            // The modification time and MIME type are forwarded alongside the bytes; the proxy
            // does not check them against data.
            Channel.UpdateEntityPhoto(cntx, _ID,_PhotoLastModified, _PhotoMime,data);
        }
        catch (Exception ex)
        {
            HandleError(ex);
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
    /// Every operation above shares this handler. With no delegate installed, the original
    /// exception becomes the InnerException of a new Exception with the message "server exception",
    /// so callers that catch specific WCF exception types must look at InnerException. With a
    /// delegate set, it is the only handler and nothing is rethrown.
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
