using System;

namespace PELDEBEX.ServerCluster.Common
{
    public class Constants
    {
        /// <summary>
        /// SQL Server's earliest datetime, 1 January 1753.
        /// </summary>
        public static readonly DateTime SqlMinimumDateTime = new DateTime(1753, 1, 1);
    }
}
