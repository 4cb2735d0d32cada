/*
 * One row of the Opportunity table: EntityDao pairs each public property with the column CV plus
 * its name, so renaming a property renames the column it needs. A new item's IndexUpdate is
 * CreateNewEvent, the enum's first value, and it is written by name.
 */
using System;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.ServerCluster.Item
{
    /// <summary>
    /// An opportunity (sales deal): one row of the Opportunity table.
    /// </summary>
    public class Opportunity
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
        public DBIndexUpdateMethod IndexUpdate { get; set; }
        public DateTime Timestamp { get; set; }
        public bool IsRemoved { get; set; }
    }
}
