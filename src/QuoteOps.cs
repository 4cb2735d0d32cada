/*
 * Loads an opportunity's non-removed quotes by binding its id to @Id in the quote query and
 * running it through EntityDao with the long connection timeout.
 */
using System;
using System.Collections.Generic;

using System.Data.SqlClient;

using PELDEBEX.ServerCluster.Database;

namespace PELDEBEX.ServerCluster.Opportunity
{
    public class QuoteOps
    {
        /// <summary>
        /// Returns every non-removed quote of the opportunity.
        /// </summary>
        public static IList<Quote> LoadAllByOpportunityId(Access access, Guid oppId)
        {
            Parameters param = new Parameters();
            param.Add("@Id", oppId);
            return EntityDao<Quote>.LoadAll(access, Queries.Quote.LoadAllQuotesByOppId, param, ConnectionTimeout.LongTimeout);
        }
    }
}
