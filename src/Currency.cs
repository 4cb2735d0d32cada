using System;

namespace PELDEBEX.ServerCluster.Opportunity
{
    /// <summary>
    /// A currency; sums count only opportunities in the default one.
    /// </summary>
    public class Currency
    {
        public Guid Id { get; set; }
        public bool IsDefault { get; set; }
        public bool IsRemoved { get; set; }
    }
}
