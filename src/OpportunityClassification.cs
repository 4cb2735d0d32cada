namespace PELDEBEX.ServerCluster.Opportunity
{
    /// <summary>
    /// An opportunity's classification, stored as its int. Its values are the server's.
    /// </summary>
    public enum OpportunityClassification
    {
    }
}
