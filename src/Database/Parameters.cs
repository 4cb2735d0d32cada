using System.Collections.Generic;

namespace PELDEBEX.ServerCluster.Database
{
    /// <summary>
    /// The named values of a SQL command, filled with Add("@name", value).
    /// </summary>
    public class Parameters : Dictionary<string, object>
    {
    }
}
