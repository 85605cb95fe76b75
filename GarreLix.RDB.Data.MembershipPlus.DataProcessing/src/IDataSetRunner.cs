using System;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// The part of a runner that the visitor drives without knowing the entity type: binding,
    /// sizing, walking and the closing summary. TotalEntities is read to restore the visitor total.
    /// </summary>
    public interface IDataSetRunner
    {
        long TotalEntities { get; }

        void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress);

        void InitSetSummary();

        void StartProcess();

        void SummarizeState();
    }
}
