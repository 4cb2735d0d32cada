/*
 * Declares currency, quote and opportunity data-access classes that add nothing to their EntityDao
 * base.
 */
using System.Data.SqlClient;

using PELDEBEX.ServerCluster.Database;

namespace PELDEBEX.ServerCluster.Opportunity
{
    public class CurrencyBase : EntityDao<Currency> { }
    public class QuoteBase : EntityDao<Quote> { }

    public class OpportunityBase : EntityDao<Item.Opportunity>
    {
    }
}
