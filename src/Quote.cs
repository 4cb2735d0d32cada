using System;

namespace PELDEBEX.ServerCluster.Opportunity
{
    /// <summary>
    /// A quote made for an opportunity.
    /// </summary>
    public class Quote
    {
        public Guid Id { get; set; }
        public Guid OpportunityId { get; set; }
        public bool IsRemoved { get; set; }
    }
}
