/*
 * Tests the in-use and closed-stage lookups for currencies and opportunity properties, and the
 * listing of quotes per opportunity. Each test builds its rows through the DatabaseTest helpers.
 * It then checks which ids the lookups accept, including ids that were never stored.
 */
using System;
using System.Linq;
using Xunit;

namespace PELDEBEX.ServerCluster.Opportunity.Tests
{
    public class PropertyCurrencyQuoteTests : DatabaseTest
    {
        [Fact]
        public void CurrencyIsInUseWhenAnOpportunityHasIt()
        {
            var used = AddCurrency(true);
            var unused = AddCurrency(false);
            Add("Deal", currency: used);

            Assert.True(CurrencyOps.IsInUse(Access, used));
            Assert.False(CurrencyOps.IsInUse(Access, unused));
        }

        [Fact]
        public void StageAndTypeChecks()
        {
            var won = AddProperty("Won", OpportunityPropertyType.Stage, won: true);
            var lost = AddProperty("Lost", OpportunityPropertyType.Stage, lost: true);
            var type = AddProperty("Service", OpportunityPropertyType.Type);
            Add("Deal", stage: won, type: type);
            // The lost stage is used only by an opportunity that is deleted straight away, so
            // IsInUse on it expects false: removed opportunities do not count as usage.
            OpportunityOps.Delete(Access, Add("Removed", stage: lost));

            Assert.True(OpportunityPropertyOps.IsInUse(Access, won));
            Assert.True(OpportunityPropertyOps.IsInUse(Access, type));
            Assert.False(OpportunityPropertyOps.IsInUse(Access, lost));
            // The won and lost flags are checked crosswise, so each flag is tested both on the
            // stage where it is set and on the one where it is not.
            Assert.True(OpportunityPropertyOps.IsClosedWon(Access, won));
            Assert.False(OpportunityPropertyOps.IsClosedWon(Access, lost));
            Assert.True(OpportunityPropertyOps.IsClosedLost(Access, lost));
            Assert.False(OpportunityPropertyOps.IsClosedLost(Access, won));
        }

        [Fact]
        public void UnknownPropertyIdsGiveFalse()
        {
            var unknown = Guid.NewGuid();
            Assert.False(OpportunityPropertyOps.IsInUse(Access, unknown));
            Assert.False(OpportunityPropertyOps.IsClosedWon(Access, unknown));
            Assert.False(OpportunityPropertyOps.IsClosedLost(Access, unknown));
        }

        [Fact]
        public void QuotesOfAnOpportunityLeaveRemovedOnesOut()
        {
            var id = Add("Deal");
            var quote = QuoteBase.Insert(Access, new Quote { OpportunityId = id });
            // The second quote is deleted at once and the third belongs to another opportunity, so
            // only the first should come back.
            QuoteBase.Delete(Access, QuoteBase.Insert(Access, new Quote { OpportunityId = id }));
            QuoteBase.Insert(Access, new Quote { OpportunityId = Add("Other") });

            Assert.Equal(new[] { quote }, QuoteOps.LoadAllByOpportunityId(Access, id).Select(q => q.Id));
        }
    }
}
