namespace PELDEBEX.ServerCluster.Common
{
    /// <summary>
    /// What the search index must do with an item. CreateNewEvent comes first: it is the default
    /// that a new item is marked with.
    /// </summary>
    public enum DBIndexUpdateMethod
    {
        CreateNewEvent,
        UpdateExistingEvent,
        DeleteEvent
    }
}
