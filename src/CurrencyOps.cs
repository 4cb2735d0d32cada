/*
 * Reports whether a currency is in use by counting Opportunity rows whose CVcurrency matches the
 * given id.
 */
using System;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Opportunity;

namespace PELDEBEX.ServerCluster.Opportunity
{
    public class CurrencyOps
    {
        public static bool IsInUse(Access access, Guid currencyId)
        {
            const string Sql = @"SELECT Count(CVid) FROM Opportunity
                  WHERE CVcurrency=@currencyId";

            var parms = new Parameters();
            parms.Add("@currencyId", currencyId);

            // Any count above zero, such as 1, means the currency is in use; zero returns false.
            return EntityDao.Load<int>(access, Sql, parms, ConnectionTimeout.DefaultTimeout) > 0;
        }
    }
}
