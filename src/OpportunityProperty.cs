using System;

namespace PELDEBEX.ServerCluster.Opportunity
{
    /// <summary>
    /// A stage or a type that opportunities are put in.
    /// </summary>
    public class OpportunityProperty
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public OpportunityPropertyType PropertyType { get; set; }
        public int Order { get; set; }
        public bool IsCompletedWon { get; set; }
        public bool IsCompletedLost { get; set; }
        public bool IsRemoved { get; set; }
    }
}
