/*
 * Gives each test an isolated database: xUnit builds a new instance for every test, so the
 * constructor opens a new in-memory connection and applies the schema, and Dispose drops it
 * afterwards. The helpers insert opportunities, stage and type properties, currencies and relation
 * rows with defaults, so a test names only the fields it checks. Names turns a result into a
 * sorted list of names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.ItemRelation;
using Stubs;

namespace PELDEBEX.ServerCluster.Opportunity.Tests
{
    /// <summary>
    /// Each test gets its own empty database: the stand-in with the shipped schema applied.
    /// </summary>
    public abstract class DatabaseTest : IDisposable
    {
        /// <summary>
        /// Shared by every test, so it must never be added to; it stands for an unused filter.
        /// </summary>
        protected static readonly IList<Guid> None = new List<Guid>();
        /// <summary>
        /// Field initializers run before the constructor, so the connection exists when Access is
        /// built.
        /// </summary>
        private readonly SqlServerStandIn connection = new SqlServerStandIn();
        protected readonly Access Access;

        protected DatabaseTest()
        {
            Access = new Access(connection);
            Access.ExecuteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Database", "Schema.sql")), null);
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        /// <summary>
        /// Every argument left out keeps its default: Guid.Empty for the ids, zero for the amount
        /// and classification, and default(DateTime) for the expiry.
        /// </summary>
        protected Guid Add(string name, double amount = 0, Guid stage = default(Guid), Guid type = default(Guid), Guid owner = default(Guid),
                           Guid currency = default(Guid), DateTime expiry = default(DateTime), int classification = 0)
        {
            return OpportunityOps.Insert(Access, new Item.Opportunity
            {
                Name = name, SaleAmount = amount, Stage = stage, Type = type, OwnerId = owner,
                Currency = currency, ExpiryDate = expiry, Classification = classification
            });
        }

        protected Guid AddProperty(string name, OpportunityPropertyType type, int order = 0, bool won = false, bool lost = false)
        {
            return OpportunityPropertyBase.Insert(Access, new OpportunityProperty
            {
                Name = name, PropertyType = type, Order = order, IsCompletedWon = won, IsCompletedLost = lost
            });
        }

        protected Guid AddCurrency(bool isDefault)
        {
            return CurrencyBase.Insert(Access, new Currency { IsDefault = isDefault });
        }

        /// <summary>
        /// An ItemRelation row, as other parts of the server write it, from the entity to the opportunity.
        /// </summary>
        protected void Relate(EntityBase entity, Guid opportunityId, bool removed = false)
        {
            var parameters = new Parameters();
            parameters.Add("@id", Guid.NewGuid());
            // The entity type goes in by name, the way EntityType values are stored.
            parameters.Add("@leftType", entity.EntityType.ToString());
            parameters.Add("@leftId", entity.Id);
            parameters.Add("@rightId", opportunityId);
            parameters.Add("@removed", removed);
            Access.ExecuteCommand(@"INSERT INTO ItemRelation (CVid, CVleftType, CVleftId, CVrightType, CVrightId, CVisRemoved)
                                    VALUES (@id, @leftType, @leftId, 'Opportunity', @rightId, @removed)", parameters);
        }

        protected static EntityBase Entity(EntityType type)
        {
            return new EntityBase { Id = Guid.NewGuid(), EntityType = type };
        }

        /// <summary>
        /// Sorting lets tests compare names without relying on the order a query returns.
        /// </summary>
        protected static IEnumerable<string> Names(IEnumerable<Item.Opportunity> opportunities)
        {
            return opportunities.Select(o => o.Name).OrderBy(name => name);
        }
    }
}
