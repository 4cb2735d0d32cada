/*
 * Builds a fresh database on SqlServerStandIn and applies the schema. It then inserts one default
 * currency, two stages, one type and three opportunities, all in that currency and type. One
 * opportunity is related to a contact through a hand-written ItemRelation row. The program prints
 * the contact's opportunities, the totals per stage, the won sales per type and whether the
 * currency is in use. The order matters: the schema must exist before any insert, and the stage,
 * type and currency ids must exist before the opportunities that store them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.ItemRelation;
using PELDEBEX.ServerCluster.Opportunity;
using Stubs;

namespace Example
{
    /// <summary>
    /// Uses the library as the server would, on the SQL Server stand-in.
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            // The in-memory database lives only while this connection is open, so everything
            // written below is lost when the using block disposes it; Access opens it if it is
            // closed and never closes it.
            using (var connection = new SqlServerStandIn())
            {
                var access = new Access(connection);
                // Null parameters bind nothing, and the whole schema batch goes through a single
                // ExecuteCommand call.
                access.ExecuteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Database", "Schema.sql")), null);

                var euro = CurrencyBase.Insert(access, new Currency { IsDefault = true });
                var lead = OpportunityPropertyBase.Insert(access, new OpportunityProperty { Name = "Lead", PropertyType = OpportunityPropertyType.Stage, Order = 1 });
                var won = OpportunityPropertyBase.Insert(access, new OpportunityProperty { Name = "Won", PropertyType = OpportunityPropertyType.Stage, Order = 2, IsCompletedWon = true });
                var service = OpportunityPropertyBase.Insert(access, new OpportunityProperty { Name = "Service", PropertyType = OpportunityPropertyType.Type });

                var support = OpportunityOps.Insert(access, new PELDEBEX.ServerCluster.Item.Opportunity { Name = "Support contract", SaleAmount = 1200, Stage = won, Type = service, Currency = euro });
                OpportunityOps.Insert(access, new PELDEBEX.ServerCluster.Item.Opportunity { Name = "Training", SaleAmount = 800, Stage = lead, Type = service, Currency = euro });
                OpportunityOps.Insert(access, new PELDEBEX.ServerCluster.Item.Opportunity { Name = "Audit", SaleAmount = 450, Stage = lead, Type = service, Currency = euro });

                // The contact is never stored anywhere; only its Guid and type appear in the
                // relation row.
                var contact = new EntityBase { Id = Guid.NewGuid(), EntityType = EntityType.Contact };
                var relation = new Parameters();
                relation.Add("@id", Guid.NewGuid());
                relation.Add("@contactId", contact.Id);
                relation.Add("@opportunityId", support);
                access.ExecuteCommand(@"INSERT INTO ItemRelation (CVid, CVleftType, CVleftId, CVrightType, CVrightId, CVisRemoved)
                                        VALUES (@id, 'Contact', @contactId, 'Opportunity', @opportunityId, 0)", relation);

                // An empty list leaves the matching filter unused, as the tests show.
                var none = new List<Guid>();
                var allTime = new DateRange { Start = Constants.SqlMinimumDateTime, End = DateTime.UtcNow };

                Console.WriteLine("Related to the contact:");
                foreach (var opportunity in OpportunityOps.ReadAllFilteredQuery(access, null, none, none, none, contact, null, Constants.SqlMinimumDateTime))
                    Console.WriteLine("  {0}", opportunity.Name);
                Console.WriteLine("Total per stage:");
                foreach (var total in OpportunityOps.ReadTotalOpportunitiesByStage(access, none, allTime))
                    Console.WriteLine("  {0}: {1}", total.Key, total.Value);
                Console.WriteLine("Won sales per type:");
                foreach (var total in OpportunityOps.ReadTotalSalesByType(access, none, allTime))
                    Console.WriteLine("  {0}: {1}", total.Key, total.Value);
                Console.WriteLine("Currency in use: {0}", CurrencyOps.IsInUse(access, euro));
            }
        }
    }
}
