/*
 * Tests the aggregate queries over opportunity amounts: pipeline totals by stage, won sales per
 * date range for one user, won and open totals per type, and filtered sums. The constructor gives
 * each test one default currency and three stages ordered Lead, Won, Lost, with won and lost flags
 * on the last two. Expected dictionaries are keyed by property name or by a formatted date range.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.ServerCluster.Common;
using Xunit;

namespace PELDEBEX.ServerCluster.Opportunity.Tests
{
    public class TotalsTests : DatabaseTest
    {
        /// <summary>
        /// Spans from the SQL minimum date to the year 9999, so no expiry date is filtered out.
        /// </summary>
        private static readonly DateRange AllTime = new DateRange { Start = Constants.SqlMinimumDateTime, End = new DateTime(9999, 1, 1) };
        private static readonly DateRange January = new DateRange { Start = new DateTime(2026, 1, 1), End = new DateTime(2026, 1, 31) };
        private static readonly DateRange February = new DateRange { Start = new DateTime(2026, 2, 1), End = new DateTime(2026, 2, 28) };
        private readonly Guid currency;
        private readonly Guid open;
        private readonly Guid won;
        private readonly Guid lost;

        public TotalsTests()
        {
            currency = AddCurrency(true);
            open = AddProperty("Lead", OpportunityPropertyType.Stage, order: 1);
            won = AddProperty("Won", OpportunityPropertyType.Stage, order: 2, won: true);
            lost = AddProperty("Lost", OpportunityPropertyType.Stage, order: 3, lost: true);
        }

        [Fact]
        public void PipelineTotalPerActiveStage()
        {
            Add("Lead in January", 100, open, currency: currency, expiry: January.End);
            Add("Lead in February", 50, open, currency: currency, expiry: February.Start);
            Add("Won", 200, won, currency: currency, expiry: January.Start);
            Add("Lost", 70, lost, currency: currency, expiry: January.Start);
            // The removed stage must not appear as a key, and Lost is absent although it has a 70
            // record, so closed-lost stages are left out of the pipeline.
            OpportunityPropertyBase.Delete(Access, AddProperty("Removed", OpportunityPropertyType.Stage));

            // Over all time, Lead sums 100 + 50 = 150 and Won is 200; for January the February
            // lead drops out, leaving Lead at 100.
            Assert.Equal(new Dictionary<string, double> { { "Lead", 150 }, { "Won", 200 } },
                         OpportunityOps.ReadTotalOpportunitiesByStage(Access, None, AllTime));
            Assert.Equal(new Dictionary<string, double> { { "Lead", 100 }, { "Won", 200 } },
                         OpportunityOps.ReadTotalOpportunitiesByStage(Access, None, January));
        }

        [Fact]
        public void WonSalesOfOneUserPerDateRange()
        {
            var user = Guid.NewGuid();
            // The expiry is at noon on January 31 and still counts for January, so the range end
            // covers the whole last day.
            Add("Won on the last day", 100, won, owner: user, currency: currency, expiry: January.End.AddHours(12));
            var assigned = Add("Won as assignee", 40, won, currency: currency, expiry: February.Start);
            // Assignment alone ties this record to the user, which gives February its 40.
            OpportunityOps.AssignToUser(Access, assigned, user);
            Add("Open", 10, open, owner: user, currency: currency, expiry: January.Start);
            Add("Someone else's", 20, won, owner: Guid.NewGuid(), currency: currency, expiry: January.Start);

            // The open record and the other owner's won record add nothing; keys take the
            // yyyy-MM-dd - yyyy-MM-dd form of each range.
            Assert.Equal(new Dictionary<string, double> { { "2026-01-01 - 2026-01-31", 100 }, { "2026-02-01 - 2026-02-28", 40 } },
                         OpportunityOps.ReadTotalSales(Access, user, new[] { January, February }));
            Assert.Empty(OpportunityOps.ReadTotalSales(Access, user, null));
        }

        [Fact]
        public void WonAndOpenTotalsPerType()
        {
            var service = AddProperty("Service", OpportunityPropertyType.Type);
            AddProperty("Product", OpportunityPropertyType.Type);
            // A removed type with the same name must neither add a second Service key nor replace
            // the live one.
            OpportunityPropertyBase.Delete(Access, AddProperty("Service", OpportunityPropertyType.Type));
            Add("Won service", 300, won, service, currency: currency);
            Add("Open service", 30, open, service, currency: currency);
            Add("Lost service", 3, lost, service, currency: currency);

            // Product has no opportunities yet appears with 0. Sales count only the won 300 and
            // open totals only the open 30, with the lost 3 in neither.
            Assert.Equal(new Dictionary<string, double> { { "Service", 300 }, { "Product", 0 } },
                         OpportunityOps.ReadTotalSalesByType(Access, None, AllTime));
            Assert.Equal(new Dictionary<string, double> { { "Service", 30 }, { "Product", 0 } },
                         OpportunityOps.ReadTotalOppsByType(Access, None, AllTime));
        }

        [Fact]
        public void FilteredSumsCountOnlyTheDefaultCurrency()
        {
            Add("January", 100, open, currency: currency, expiry: January.Start);
            Add("February", 50, won, currency: currency, expiry: February.Start);
            // The 1000 in a non-default currency is left out of every sum below.
            Add("Other currency", 1000, open, currency: AddCurrency(false), expiry: January.Start);

            Assert.Equal(150, OpportunityOps.ReadOpportunityTotalQuery(Access, null, None, None, None));
            Assert.Equal(50, OpportunityOps.ReadOpportunityTotalQuery(Access, null, None, new[] { won }, None));
            Assert.Equal(100, OpportunityOps.ReadOpportunityTotalByDateQuery(Access, null, None, None, None, January));
            // The lost stage matches nothing in January, so the sum is 0.
            Assert.Equal(0, OpportunityOps.ReadOpportunityTotalByDateQuery(Access, null, None, new[] { lost }, None, January));
        }
    }
}
