/*
 * Client-side pass-through for the short message attachment service contract: each service method
 * forwards its arguments to the WCF channel that ClientBase opens for the chosen endpoint and
 * returns whatever the channel answers. Every call runs inside a try block whose catch hands the
 * exception to HandleError, so the outcome of a failure depends on DelHandleError: with a delegate
 * the method returns null, 0 or nothing, and without one the caller gets a wrapping exception.
 * Most entities coming back are marked with StartAutoUpdating = true. Entities sent out as paging
 * anchors or reference sources go as ShallowCopy(false, false) copies. Beyond the error delegate
 * and the ClientBase channel, the proxy keeps no state of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq; 
using System.ServiceModel;
using GarreLix.RDB.Data;


namespace GarreLix.RDB.Data.MembershipPlus
{
#region ShortMessageAttachmentServiceProxy
/// <summary>
/// This class is used on the the stateless service proxy object used 
/// at the application client interface to the database layer services.
/// </summary>
public class ShortMessageAttachmentServiceProxy : ClientBase<IShortMessageAttachmentService2>, IShortMessageAttachmentService2
{
    /// <summary>
    /// Optional error sink. When it is set, HandleError passes each caught exception to it and the
    /// failing method then returns its fallback value (null, 0 or nothing) instead of throwing, so
    /// callers that set it must check for those fallbacks.
    /// </summary>
    public Action<Exception> DelHandleError = null;

    /// <summary>
    /// Loads the client endpoint configuration named "HTTP", so an endpoint of that name must exist
    /// in the application's configuration for this constructor to yield a usable channel.
    /// </summary>
    public ShortMessageAttachmentServiceProxy() : base("HTTP") { }
    /// <summary>
    /// svcConfig names the endpoint configuration to load in place of the default "HTTP" one.
    /// </summary>
    public ShortMessageAttachmentServiceProxy(string svcConfig) : base(svcConfig) { }
    /// <summary>
    /// Builds the channel from a binding and address supplied in code, without reading endpoint
    /// configuration.
    /// </summary>
    public ShortMessageAttachmentServiceProxy(System.ServiceModel.Channels.Binding binding,
                  EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

    /// <summary>
    /// filter is passed through untouched, and the set description comes straight from the service.
    /// A null result means a failure was absorbed by DelHandleError.
    /// </summary>
    public ShortMessageAttachmentSet GetSetInfo(CallContext cntx,
                                                       string filter)
    {
        try
        {
            return Channel.GetSetInfo(cntx, 
                                      filter);
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }

    /// <summary>
    /// Sends the whole entities array in a single channel call and returns the service's change
    /// results. Null means the error delegate absorbed a failure, not that nothing changed.
    /// </summary>
    public ChangeOpResults<ShortMessageAttachmentUpdateResult> AddOrUpdateEntities(CallContext cntx,
                                                                              ShortMessageAttachmentSet set,
                                                                              ShortMessageAttachment[] entities)
    {
        try
        {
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

    /// <summary>
    /// Because this method returns void, once DelHandleError is set a failure leaves the caller no
    /// trace except what the delegate itself records.
    /// </summary>
    public void EnqueueNewOrUpdateEntities(CallContext cntx,
                                                ShortMessageAttachmentSet set,
                                                ShortMessageAttachment[] entities)
    {
        try
        {
            Channel.EnqueueNewOrUpdateEntities(cntx, 
                                                      set,
                                                      entities);
        }
        catch (Exception ex)
        {
            HandleError(ex);
        }
    }
    
    /// <summary>
    /// On a handled failure this returns null rather than an empty OperationResults, so callers
    /// must test for null before reading results.
    /// </summary>
    public OperationResults DeleteEntities(CallContext cntx, 
                                           ShortMessageAttachmentSet set,
                                           ShortMessageAttachment[] entities)
    {
        try
        {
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
    /// The page block is returned exactly as received; unlike the item-returning queries, nothing
    /// in it is marked with StartAutoUpdating here.
    /// </summary>
    public ShortMessageAttachmentPageBlock NextPageBlock(CallContext cntx,
                                                ShortMessageAttachmentSet set,
                                                QueryExpresion qexpr,
                                                ShortMessageAttachment prevlast)
    {
        try
        {
            // Only the local parameter is replaced by a shallow copy, so the caller's own prevlast
            // object is never the one serialized. A null prevlast is sent as null.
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

    public IEnumerable<ShortMessageAttachment> GetPageItems(CallContext cntx,
                                                ShortMessageAttachmentSet set,
                                                QueryExpresion qexpr,
                                                ShortMessageAttachment prevlast)
    {
        try
        {
            if(prevlast != null) prevlast = prevlast.ShallowCopy(false, false);
            // Select is deferred, so StartAutoUpdating is set on each item only when the caller
            // enumerates the result, after this method and its try block have returned.
            // Enumerating again runs the lambda again. Select throws on a null source, so a null
            // sequence from the channel reaches HandleError just like a service failure.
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
                                                       ShortMessageAttachmentSet set,
                                                       QueryExpresion qexpr)
    {
        try
        {
            return Channel.QueryEntityCount(cntx, 
                                            set,
                                            qexpr);
        }
        catch (Exception ex)
        {
            HandleError(ex);
            // Zero is also the fallback after a handled error, so with DelHandleError set a count
            // of 0 alone cannot tell an empty match from a failed call.
            return 0;
        }
    }

    public IEnumerable<ShortMessageAttachment> QueryDatabase(CallContext cntx,
                                                ShortMessageAttachmentSet set,
                                                QueryExpresion qexpr)
    {
        try
        {
            // Items are marked lazily, as in GetPageItems: the flag is applied only during
            // enumeration, outside the try block.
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

    public IEnumerable<ShortMessageAttachment> QueryDatabaseLimited(CallContext cntx,
                                                ShortMessageAttachmentSet set, 
                                                QueryExpresion qexpr, 
                                                int maxRecords)
    {
        try
        {
            // maxRecords is forwarded without any check here; whatever limit applies is enforced
            // by the service.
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
                                                ShortMessageAttachmentSet set, 
                                                ShortMessageAttachmentSetConstraints constraints, 
                                                QueryExpresion qexpr)
    {
        try
        {
            // Counts matches under the single constraints object. A handled error again yields 0.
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
                                                   ShortMessageAttachmentSet set, 
                                                   ShortMessageAttachmentSetConstraints[] cnstSets, 
                                                   QueryExpresion qexpr)
    {
        try
        {
            // All cnstSets go to the service in one call, and the matching pointers come back
            // unchanged.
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

    public IEnumerable<ShortMessageAttachment> ConstraintQuery(CallContext cntx,
                                                ShortMessageAttachmentSet set,
                                                ShortMessageAttachmentSetConstraints constraints,
                                                QueryExpresion qexpr)
    {
        try
        {
            // Items are marked with StartAutoUpdating only as the caller iterates, since the
            // projection is deferred.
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

    public IEnumerable<ShortMessageAttachment> ConstraintQueryLimited(CallContext cntx,
                                                ShortMessageAttachmentSet set,
                                                ShortMessageAttachmentSetConstraints constraints,
                                                QueryExpresion qexpr,
                                                int maxRecords)
    {
        try
        {
            // Same deferred marking as ConstraintQuery, with maxRecords passed through unchecked.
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
                                                              ShortMessageAttachment entity)
    {
        try
        {
            // entity is dereferenced to make the shallow copy, so a null entity throws inside the
            // try and is routed through HandleError. The service receives the copy, not the
            // caller's instance.
            ShortMessage result = Channel.MaterializeShortMessageRef(cntx,
                                                     entity.ShallowCopy(false, false));
            // A null result, meaning no referenced message, is returned unmarked rather than
            // treated as an error.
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
    
    public ShortMessageAttachment LoadEntityByKey(CallContext cntx,
                                                              string _ID)
    {
        try
        {
            // _ID is the sole key argument. The loaded entity is marked only when the service
            // found one.
            ShortMessageAttachment result = Channel.LoadEntityByKey(cntx,
                                                     _ID);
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

    public ShortMessageAttachment LoadEntityGraphRecurs(CallContext cntx,
                                                              string _ID,
                                                              EntitySetType[] excludedSets,
                                                              EntitySetRelation[] futherDrillSets)
    {
        try
        {
            // The graph root is returned as received, without the StartAutoUpdating marking that
            // LoadEntityByKey applies.
            return Channel.LoadEntityGraphRecurs(cntx,
                                                     _ID,
                                                     excludedSets,
                                                     futherDrillSets);
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }

    public List<ShortMessageAttachment> LoadEntityByNature(CallContext cntx,
                                                              string _ID)
    {
        try
        {
            List<ShortMessageAttachment> entities = Channel.LoadEntityByNature(cntx,
                                                     _ID);
            // Unlike the query methods, the null check and ToList run at once. Every returned item
            // is therefore already marked when the method returns, and a null list comes back as
            // null instead of going to HandleError.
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
    
    #region entity properties streaming methods
    public byte[] LoadEntityMsgData(CallContext cntx,
                                                              string _ID)
    {
        try
        {
            // Returns the raw byte payload stored for _ID, or null after a handled error.
            return Channel.LoadEntityMsgData(cntx,
                                                     _ID);
        }
        catch (Exception ex)
        {
            HandleError(ex);
            return null;
        }
    }

    public void UpdateEntityMsgData(CallContext cntx,
                                                              string _ID,
                                                              byte[] data)
    {
        try
        {
            // data is forwarded as-is. This is a void call, so handled failures are invisible to
            // the caller.
            Channel.UpdateEntityMsgData(cntx,
                                                     _ID, data);
        }
        catch (Exception ex)
        {
            HandleError(ex);
        }
    }

    #endregion entity properties streaming methods
    public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters)
    {
        try
        {
            // sorters is passed straight to the service, which computes the token options.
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
            // qexpr and tkstr go to the service unchanged; null is the handled-error result.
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
        // With a delegate, the exception is only reported, and the calling method continues to its
        // fallback return. Without one, the original exception becomes the InnerException of a new
        // Exception with the message "server exception", thrown from the catch block. An exception
        // thrown by the delegate itself also escapes to the caller.
        if (DelHandleError != null)
            DelHandleError(ex);
        else 
            throw new Exception("server exception", ex);
    }
}
#endregion ShortMessageAttachmentServiceProxy

}
