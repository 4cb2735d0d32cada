namespace PELDEBEX.ServerCluster.Database
{
    /// <summary>
    /// Command timeouts in seconds.
    /// </summary>
    public class ConnectionTimeout
    {
        public const int DefaultTimeout = 30;
        public const int LongTimeout = 120;
    }
}
