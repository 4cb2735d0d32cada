/*
 * Checks opportunity record operations against the inherited database fixture: inserted values
 * round-trip, deletion keeps the row readable but marks it removed, and unknown ids read as null.
 */
using System;
using System.Linq;
using PELDEBEX.ServerCluster.Common;
using Xunit;

namespace PELDEBEX.ServerCluster.Opportunity.Tests
{
    public class OpportunityRecordTests : DatabaseTest
    {
        [Fact]
        public void InsertReadReadAllAndDelete()
        {
            var id = OpportunityOps.Insert(Access, new Item.Opportunity { Name = "Deal", SaleAmount = 250 });

            var read = OpportunityOps.Read(Access, id);
            Assert.Equal("Deal", read.Name);
            Assert.Equal(250, read.SaleAmount);
            Assert.Equal(new[] { id }, OpportunityOps.ReadAll(Access).Select(o => o.Id));

            OpportunityOps.Delete(Access, id);
            var deleted = OpportunityOps.Read(Access, id);
            Assert.True(deleted.IsRemoved);
            Assert.Equal(DBIndexUpdateMethod.DeleteEvent, deleted.IndexUpdate);
        }

        [Fact]
        public void ReadOfAnUnknownIdGivesNull()
        {
            // A record is stored first, so the null comes from an id that matches nothing, not
            // from an empty table.
            Add("Deal");
            Assert.Null(OpportunityOps.Read(Access, Guid.NewGuid()));
        }
    }
}
