using System;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// Progress of one entity set, either in loading (IsLoadEvent) or in handling its records.
    /// DonePercent runs from 0 to 100. EstimatedTime is the remaining time of the whole walk, set
    /// by the visitor on handling events once some records are processed.
    /// </summary>
    public class EnumProgressEvent
    {
        public EntitySetType SetType { get; set; }

        public bool IsLoadEvent { get; set; }

        public double DonePercent { get; set; }

        public TimeSpan? EstimatedTime { get; set; }
    }

    /// <summary>
    /// A change in the processing state of one entity set, with its current total.
    /// </summary>
    public class EnumProgressStateEvent
    {
        public EntitySetType SetType { get; set; }

        public EntitySetProcState ProcState { get; set; }

        public long TotalItems { get; set; }
    }
}
