/*
 * Carries the first thirteen properties of an Opportunity, without IndexUpdate, Timestamp and
 * IsRemoved; when loaded through EntityDao, each is filled from the column CV plus its name, and
 * any other column is skipped.
 */
using System;

namespace PELDEBEX.ServerCluster.Opportunity
{
    /// <summary>
    /// The fields of an opportunity that the search index is fed with.
    /// </summary>
    public class OpportunityIndex
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTime ExpiryDate { get; set; }
        public Guid Stage { get; set; }
        public Guid Type { get; set; }
        public Guid OwnerId { get; set; }
        public double SaleAmount { get; set; }
        public Guid Currency { get; set; }
        public Guid CampaignId { get; set; }
        public string Comment { get; set; }
        public int Probability { get; set; }
        public int Classification { get; set; }
        public string Invoice { get; set; }
    }
}
