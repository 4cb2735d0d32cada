namespace PELDEBEX.ServerCluster.Opportunity
{
    /// <summary>
    /// What an OpportunityProperty is, stored by name.
    /// </summary>
    public enum OpportunityPropertyType
    {
        Stage,
        Type
    }
}
