namespace PELDEBEX.ServerCluster.ItemRelation
{
    /// <summary>
    /// The item types that relations name, stored by name.
    /// </summary>
    public enum EntityType
    {
        Contact,
        Company,
        Project,
        Opportunity
    }
}
