/*
 * Checks that assignees are stored per opportunity and can be cleared. It also checks that the
 * search index feed picks opportunities by their index flag: new ones as CreateNewEvent, updated
 * ones as UpdateExistingEvent and deleted ones as DeleteEvent.
 */
using System;
using System.Linq;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.ItemRelation;
using Xunit;

namespace PELDEBEX.ServerCluster.Opportunity.Tests
{
    public class AssigneeAndIndexTests : DatabaseTest
    {
        [Fact]
        public void AssignGetAndClearAssignees()
        {
            var id = Add("Deal");
            var first = Guid.NewGuid();
            var second = Guid.NewGuid();
            OpportunityOps.AssignToUser(Access, id, first);
            OpportunityOps.AssignToUser(Access, id, second);
            // An assignee on another opportunity must not leak into the first one's list.
            OpportunityOps.AssignToUser(Access, Add("Other"), Guid.NewGuid());

            // Both sides are sorted because the order GetAssignees returns is not asserted.
            Assert.Equal(new[] { first, second }.OrderBy(g => g), OpportunityOps.GetAssignees(Access, id).OrderBy(g => g));
            OpportunityOps.ClearAssignees(Access, id);
            Assert.Empty(OpportunityOps.GetAssignees(Access, id));
        }

        [Fact]
        public void SearchIndexFeedFollowsTheIndexFlag()
        {
            var contact = Entity(EntityType.Contact);
            var created = Add("Created", 12.5);
            var updated = Add("Updated");
            var deleted = Add("Deleted");
            foreach (var id in new[] { created, updated, deleted })
                Relate(contact, id);
            // This opportunity has no relation, and the assertions below expect it in none of the
            // feeds.
            Add("Unrelated");

            OpportunityOps.UpdateIndexField(Access, updated);
            // Deleting marks the opportunity for DeleteEvent and drops it from the ids that still
            // need indexing.
            OpportunityOps.Delete(Access, deleted);

            Assert.Equal(new[] { created, updated }.OrderBy(g => g), OpportunityOps.GetAllRequireIndexOpportunityIdsQuery(Access).OrderBy(g => g));
            var index = OpportunityOps.GetOpportunitiesForIndex(Access, DBIndexUpdateMethod.CreateNewEvent).Single();
            Assert.Equal(created, index.Id);
            Assert.Equal("Created", index.Name);
            Assert.Equal(12.5, index.SaleAmount);
            Assert.Equal(new[] { updated }, OpportunityOps.GetOpportunitiesForIndex(Access, DBIndexUpdateMethod.UpdateExistingEvent).Select(o => o.Id));
            Assert.Equal(new[] { deleted }, OpportunityOps.GetOpportunitiesForIndex(Access, DBIndexUpdateMethod.DeleteEvent).Select(o => o.Id));
        }
    }
}
