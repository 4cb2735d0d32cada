using System.Data.SqlClient;

using PELDEBEX.ServerCluster.Database;

namespace PELDEBEX.ServerCluster.Opportunity
{
    /// <summary>
    /// Entity DAO for opportunities; all behaviour comes from EntityDao.
    /// </summary>
    public class OpportunityBase : EntityDao<Opportunity>
    {
    }
}
