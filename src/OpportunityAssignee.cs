using System;

namespace PELDEBEX.ServerCluster.Opportunity
{
    /// <summary>
    /// A user assigned to an opportunity.
    /// </summary>
    public class OpportunityAssignee
    {
        public Guid Id { get; set; }
        public Guid OpportunityId { get; set; }
        public Guid UserId { get; set; }
        public bool IsRemoved { get; set; }
    }
}
