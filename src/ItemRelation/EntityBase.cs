using System;

namespace PELDEBEX.ServerCluster.ItemRelation
{
    /// <summary>
    /// An item that opportunities are related to, named by its type and id.
    /// </summary>
    public class EntityBase
    {
        public Guid Id { get; set; }
        public EntityType EntityType { get; set; }
    }
}
