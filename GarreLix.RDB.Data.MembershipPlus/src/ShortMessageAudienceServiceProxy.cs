/*
 * Client-side pass-through for the short message audience service contract: each service method
 * sends its arguments over the WCF channel provided by ClientBase and hands back the channel's
 * result. Audience entries are addressed by a two-part key, _MsgID plus _UserID, and can resolve
 * either their message or their user reference. Every call is wrapped in a try block whose catch
 * calls HandleError; with DelHandleError set, the method then returns null, 0 or nothing, and
 * otherwise a wrapping exception is thrown. Most returned entities get StartAutoUpdating = true,
 * and entities sent as paging anchors or reference sources are sent as ShallowCopy(false, false)
 * copies.
 */
using System; 
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using GarreLix.RDB.Data;


namespace GarreLix.RDB.Data.MembershipPlus
{
#region ShortMessageAudienceServiceProxy
/// <summary>
/// This class is used on the the stateless service proxy object used 
/// at the application client interface to the database layer services.
/// </summary>
public class ShortMessageAudienceServiceProxy : ClientBase<IShortMessageAudienceService2>, IShortMessageAudienceService2
{
    /// <summary>
    /// Error callback shared by all calls on this proxy instance. Setting it switches every method
    /// from throwing to returning its fallback value after the callback runs.
    /// </summary>
    public Action<Exception> DelHandleError = null;

    /// <summary>
    /// Relies on an endpoint configuration named "HTTP" being present in the application's
    /// configuration.
    /// </summary>
    public ShortMessageAudienceServiceProxy() : base("HTTP") { }
    /// <summary>
    /// Selects a different named endpoint configuration instead of "HTTP".
    /// </summary>
    public ShortMessageAudienceServiceProxy(string svcConfig) : base(svcConfig) { }
    /// <summary>
    /// Takes the binding and remote address directly from code, with no configuration lookup.
    /// </summary>
    public ShortMessageAudienceServiceProxy(System.ServiceModel.Channels.Binding binding,
                  EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

    public ShortMessageAudienceSet GetSetInfo(CallContext cntx,
                                                       string filter)
    {
        try
        {
            // Returns the service's set description for filter. It is null only if a failure was
            // absorbed by DelHandleError.
            return Channel.GetSetInfo(cntx, 
                                      filter);
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }

    public ChangeOpResults<ShortMessageAudienceUpdateResult> AddOrUpdateEntities(CallContext cntx,
                                                                              ShortMessageAudienceSet set,
                                                                              ShortMessageAudience[] entities)
    {
        try
        {
            // The array is sent in one call. A null return signals a handled failure, not an empty
            // change list.
            return Channel.AddOrUpdateEntities(cntx, 
                                                set,
                                                entities);
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }

    public void EnqueueNewOrUpdateEntities(CallContext cntx,
                                                ShortMessageAudienceSet set,
                                                ShortMessageAudience[] entities)
    {
        try
        {
            // Nothing is returned, so with DelHandleError set a failed enqueue is visible only
            // through the delegate.
            Channel.EnqueueNewOrUpdateEntities(cntx, 
                                                      set,
                                                      entities);
        }
        catch (Exception ex)
        {
            HandleError(ex);
        }
    }
    
    public OperationResults DeleteEntities(CallContext cntx, 
                                           ShortMessageAudienceSet set,
                                           ShortMessageAudience[] entities)
    {
        try
        {
            // Null after a handled failure, never an empty result object, so test for null first.
            return Channel.DeleteEntities(cntx,
                                          set, 
                                          entities);
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }

    /// <summary>
    /// The block is returned untouched; no StartAutoUpdating marking is applied to it or its
    /// contents here.
    /// </summary>
    public ShortMessageAudiencePageBlock NextPageBlock(CallContext cntx,
                                                ShortMessageAudienceSet set,
                                                QueryExpresion qexpr,
                                                ShortMessageAudience prevlast)
    {
        try
        {
            // Reassigning the parameter replaces only the local reference, so the caller's
            // prevlast stays unchanged and the service sees a shallow copy. Null passes through as
            // null.
            if(prevlast != null) prevlast = prevlast.ShallowCopy(false, false);
            return Channel.NextPageBlock(cntx,
                                                set,
                                                qexpr,
                                                prevlast);
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }

    public IEnumerable<ShortMessageAudience> GetPageItems(CallContext cntx,
                                                ShortMessageAudienceSet set,
                                                QueryExpresion qexpr,
                                                ShortMessageAudience prevlast)
    {
        try
        {
            if(prevlast != null) prevlast = prevlast.ShallowCopy(false, false);
            // The marking lambda is deferred, so it runs when the caller enumerates, outside this
            // try block. Each fresh enumeration runs it again. A null sequence from the channel
            // makes Select throw here, and HandleError treats that like any service failure.
            return Channel.GetPageItems(cntx,
                                                set,
                                                qexpr,
                                                prevlast)
                    .Select(d => 
                    { 
                        d.StartAutoUpdating = true;
                        return d;
                    });
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }

    public long QueryEntityCount(CallContext cntx,
                                                       ShortMessageAudienceSet set,
                                                       QueryExpresion qexpr)
    {
        try
        {
            // A handled error returns 0, the same value as a query that matched nothing.
            return Channel.QueryEntityCount(cntx, 
                                            set,
                                            qexpr);
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return 0;
        }
    }

    public IEnumerable<ShortMessageAudience> QueryDatabase(CallContext cntx,
                                                ShortMessageAudienceSet set,
                                                QueryExpresion qexpr)
    {
        try
        {
            // Items are flagged lazily during enumeration, exactly as in GetPageItems.
            return Channel.QueryDatabase(cntx,
                                                set,
                                                qexpr)
                        .Select(d =>
                        {
                            d.StartAutoUpdating = true;
                            return d;
                        });
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }

    public IEnumerable<ShortMessageAudience> QueryDatabaseLimited(CallContext cntx,
                                                ShortMessageAudienceSet set, 
                                                QueryExpresion qexpr, 
                                                int maxRecords)
    {
        try
        {
            // maxRecords is passed through unchecked; the service decides how it is applied.
            return Channel.QueryDatabaseLimited(cntx,
                                                set,
                                                qexpr,
                                                maxRecords)
                            .Select(d =>
                            {
                                d.StartAutoUpdating = true;
                                return d;
                            });
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }

    public long ConstraintQueryEntityCount(CallContext cntx,
                                                ShortMessageAudienceSet set, 
                                                ShortMessageAudienceSetConstraints constraints, 
                                                QueryExpresion qexpr)
    {
        try
        {
            // Constraint-based count; 0 is both a real empty count and the handled-error fallback.
            return Channel.ConstraintQueryEntityCount(cntx,
                                                set,
                                                constraints,
                                                qexpr);
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return 0;
        }
    }

    public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx,
                                                   ShortMessageAudienceSet set, 
                                                   ShortMessageAudienceSetConstraints[] cnstSets, 
                                                   QueryExpresion qexpr)
    {
        try
        {
            // cnstSets is sent whole in a single call, and the returned pointers are not
            // post-processed.
            return Channel.ConstraintsFindMatches(cntx,
                                                set,
                                                cnstSets,
                                                qexpr);
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }

    public IEnumerable<ShortMessageAudience> ConstraintQuery(CallContext cntx,
                                                ShortMessageAudienceSet set,
                                                ShortMessageAudienceSetConstraints constraints,
                                                QueryExpresion qexpr)
    {
        try
        {
            // The deferred Select marks items only when they are iterated.
            return Channel.ConstraintQuery(cntx,
                                                set,
                                                constraints,
                                                qexpr)
                                .Select(d =>
                                {
                                    d.StartAutoUpdating = true;
                                    return d;
                                });
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }

    public IEnumerable<ShortMessageAudience> ConstraintQueryLimited(CallContext cntx,
                                                ShortMessageAudienceSet set,
                                                ShortMessageAudienceSetConstraints constraints,
                                                QueryExpresion qexpr,
                                                int maxRecords)
    {
        try
        {
            // Same lazy marking as ConstraintQuery, with maxRecords forwarded unchanged.
            return Channel.ConstraintQueryLimited(cntx,
                                                set,
                                                constraints,
                                                qexpr,
                                                maxRecords)
                                .Select(d =>
                                {
                                    d.StartAutoUpdating = true;
                                    return d;
                                });
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }
    
    public ShortMessage MaterializeShortMessageRef(CallContext cntx,
                                                              ShortMessageAudience entity)
    {
        try
        {
            // Dereferencing entity for the shallow copy means a null entity fails inside the try
            // and goes to HandleError. The service gets the copy, not the caller's object.
            ShortMessage result = Channel.MaterializeShortMessageRef(cntx,
                                                     entity.ShallowCopy(false, false));
            // A null message reference is returned as null and is not treated as an error.
            if (result != null)
                    result.StartAutoUpdating = true;
                return result;
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }
    
    public User MaterializeUserRef(CallContext cntx,
                                                              ShortMessageAudience entity)
    {
        try
        {
            // Same pattern as MaterializeShortMessageRef, but it resolves the user side of the
            // audience entry; a null entity again ends up in HandleError.
            User result = Channel.MaterializeUserRef(cntx,
                                                     entity.ShallowCopy(false, false));
            // Only a found user is marked with StartAutoUpdating.
            if (result != null)
                    result.StartAutoUpdating = true;
                return result;
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }

    public ShortMessageAudienceSetConstraintsColl QuerySetConstraints(CallContext cntx, 
                                                                      ShortMessageAudienceSet set, 
                                                                      QueryExpresion qexpr, 
                                                                      int max, 
                                                                      string nextId)
    {
        try
        {
            // qexpr, max and nextId are forwarded unchanged, and the constraints collection is
            // returned without any marking or copying.
            return Channel.QuerySetConstraints(cntx, 
                                            set, 
                                            qexpr, 
                                            max, 
                                            nextId);
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }

    public ShortMessageAudience LoadEntityByKey(CallContext cntx,
                                                              string _MsgID,
                                                              string _UserID)
    {
        try
        {
            // Both key parts, _MsgID and _UserID, are needed to identify one audience entry; a
            // found entity is marked before being returned.
            ShortMessageAudience result = Channel.LoadEntityByKey(cntx,
                                                     _MsgID,
                                                     _UserID);
            if (result != null)
                    result.StartAutoUpdating = true;
                return result;
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }

    public ShortMessageAudience LoadEntityGraphRecurs(CallContext cntx,
                                                              string _MsgID,
                                                              string _UserID,
                                                              EntitySetType[] excludedSets,
                                                              EntitySetRelation[] futherDrillSets)
    {
        try
        {
            // The loaded graph root is returned as received, with no StartAutoUpdating marking,
            // unlike LoadEntityByKey.
            return Channel.LoadEntityGraphRecurs(cntx,
                                                     _MsgID,
                                                     _UserID,
                                                     excludedSets,
                                                     futherDrillSets);
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }

    public List<ShortMessageAudience> LoadEntityByNature(CallContext cntx,
                                                              string _MsgID,
                                                              string _UserID)
    {
        try
        {
            List<ShortMessageAudience> entities = Channel.LoadEntityByNature(cntx,
                                                     _MsgID,
                                                     _UserID);
            // Here the null check and ToList run immediately. Every item in a non-null list is
            // already marked when the method returns, and a null list is returned as null without
            // reaching HandleError.
            return  entities == null ? null :
                    entities.Select(d =>
                    {
                        d.StartAutoUpdating = true;
                        return d;
                    }).ToList();
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }
    
    public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters)
    {
        try
        {
            // sorters goes straight to the service, and the returned options are not altered.
            return Channel.GetNextSorterOps(cntx, sorters);
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }
    public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr)
    {
        try
        {
            // qexpr and tkstr are forwarded as given; null is returned after a handled error.
            return Channel.GetNextFilterOps(cntx, qexpr, tkstr);
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }

    private void HandleError(Exception ex)
    {
        // If the delegate is set, it is called and the caller's method then returns its fallback.
        // Otherwise the caught exception is wrapped as the InnerException of a new Exception with
        // the message "server exception" and thrown. Anything the delegate throws propagates out
        // unchanged.
        if (DelHandleError != null)
            DelHandleError(ex);
        else 
            throw new Exception("server exception", ex);
    }
}
#endregion ShortMessageAudienceServiceProxy

}
