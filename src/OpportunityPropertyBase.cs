/*
 * Gives opportunity properties the generic entity data access of EntityDao.
 */
using System.Data.SqlClient;

using PELDEBEX.ServerCluster.Database;

namespace PELDEBEX.ServerCluster.Opportunity
{
    public class OpportunityPropertyBase : EntityDao<OpportunityProperty>
    {
    }
}
