/*
 * Exercises the filtered opportunity lists against a fresh database per test. The long
 * ReadAllFilteredQuery overload takes a classification, type ids, stage ids, user ids, an entity,
 * an optional second entity and a modified-after time. A shorter one drops the two entities, and
 * another takes a time span until expiry. Empty lists and a null classification narrow nothing.
 * Most assertions compare sorted names, so only the latest and expiring lists check order.
 */
using System;
using System.Linq;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.ItemRelation;
using Xunit;

namespace PELDEBEX.ServerCluster.Opportunity.Tests
{
    public class FilteredListTests : DatabaseTest
    {
        [Fact]
        public void RelatedToAnEntityAndNarrowedByAParent()
        {
            var contact = Entity(EntityType.Contact);
            var company = Entity(EntityType.Company);
            // Both is related to the two entities, so it alone survives when the company is passed
            // as the second entity.
            var both = Add("Both");
            Relate(contact, both);
            Relate(company, both);
            Relate(contact, Add("Contact only"));
            Relate(company, Add("Company only"));

            Assert.Equal(new[] { "Both", "Contact only" },
                         Names(OpportunityOps.ReadAllFilteredQuery(Access, null, None, None, None, contact, null, DateTime.MinValue)));
            Assert.Equal(new[] { "Both" },
                         Names(OpportunityOps.ReadAllFilteredQuery(Access, null, None, None, None, contact, company, DateTime.MinValue)));
        }

        [Fact]
        public void LatestTopGivesTheNewestRelatedFirst()
        {
            var contact = Entity(EntityType.Contact);
            var company = Entity(EntityType.Company);
            foreach (var name in new[] { "First", "Second", "Third" })
                Relate(contact, Add(name));
            // Relating First to the company as well makes it the only one left when the company
            // narrows the contact's list.
            Relate(company, OpportunityOps.ReadAll(Access).Single(o => o.Name == "First").Id);
            Add("Unrelated");

            // With top 2 the two newest related opportunities come back, newest leading, so the
            // first-added one is cut off.
            Assert.Equal(new[] { "Third", "Second" },
                         OpportunityOps.ReadLatestTopFilteredQuery(Access, null, None, None, None, contact, null, 2).Select(o => o.Name));
            Assert.Equal(new[] { "First" },
                         OpportunityOps.ReadLatestTopFilteredQuery(Access, null, None, None, None, contact, company, 2).Select(o => o.Name));
        }

        [Fact]
        public void AllChangedAfterATimeNarrowedByClassificationTypesAndStages()
        {
            var type = Guid.NewGuid();
            var stage = Guid.NewGuid();
            Add("Typed", type: type);
            Add("Staged", stage: stage);
            // Each opportunity differs in one field, so each filter below keeps exactly one.
            Add("Classified", classification: 2);

            Assert.Equal(new[] { "Classified", "Staged", "Typed" },
                         Names(OpportunityOps.ReadAllFilteredQuery(Access, null, None, None, None, DateTime.MinValue)));
            Assert.Equal(new[] { "Typed" },
                         Names(OpportunityOps.ReadAllFilteredQuery(Access, null, new[] { type }, None, None, DateTime.MinValue)));
            Assert.Equal(new[] { "Staged" },
                         Names(OpportunityOps.ReadAllFilteredQuery(Access, null, None, new[] { stage }, None, DateTime.MinValue)));
            Assert.Equal(new[] { "Classified" },
                         Names(OpportunityOps.ReadAllFilteredQuery(Access, (OpportunityClassification)2, None, None, None, DateTime.MinValue)));
        }

        [Fact]
        public void ModifiedAfterLeavesOlderOpportunitiesOut()
        {
            Add("Older");
            // The time is taken between the two inserts, so only Newer was written after it.
            var between = DateTime.UtcNow;
            Add("Newer");

            Assert.Equal(new[] { "Newer" }, Names(OpportunityOps.ReadAllFilteredQuery(Access, null, None, None, None, between)));
        }

        [Fact]
        public void UsersMatchTheOwnerOrAnActiveAssignee()
        {
            var user = Guid.NewGuid();
            Add("Owned", owner: user);
            OpportunityOps.AssignToUser(Access, Add("Assigned"), user);
            var unassigned = Add("Unassigned");
            OpportunityOps.AssignToUser(Access, unassigned, user);
            // Clearing the assignee leaves Unassigned out: only active assignments count,
            // alongside the owner.
            OpportunityOps.ClearAssignees(Access, unassigned);
            Add("Other", owner: Guid.NewGuid());

            Assert.Equal(new[] { "Assigned", "Owned" },
                         Names(OpportunityOps.ReadAllFilteredQuery(Access, null, None, None, new[] { user }, DateTime.MinValue)));
        }

        [Fact]
        public void RemovedOpportunitiesAndRelationsDropOut()
        {
            var contact = Entity(EntityType.Contact);
            Relate(contact, Add("Kept"));
            // The relation is marked removed, so Unlinked drops out of the contact's list but
            // still appears when no entity is given.
            Relate(contact, Add("Unlinked"), removed: true);
            var removed = Add("Removed");
            Relate(contact, removed);
            // A deleted opportunity disappears even though its relation stays active.
            OpportunityOps.Delete(Access, removed);

            Assert.Equal(new[] { "Kept" },
                         Names(OpportunityOps.ReadAllFilteredQuery(Access, null, None, None, None, contact, null, DateTime.MinValue)));
            Assert.Equal(new[] { "Kept", "Unlinked" },
                         Names(OpportunityOps.ReadAllFilteredQuery(Access, null, None, None, None, DateTime.MinValue)));
        }

        [Fact]
        public void MyListsOfCreatedAssignedAndSharedOpportunities()
        {
            var me = Guid.NewGuid();
            var contact = Entity(EntityType.Contact);
            Relate(contact, Add("Mine", owner: me));
            var assigned = Add("Assigned");
            OpportunityOps.AssignToUser(Access, assigned, me);
            Relate(contact, assigned);
            var unassigned = Add("Unassigned");
            OpportunityOps.AssignToUser(Access, unassigned, me);
            OpportunityOps.ClearAssignees(Access, unassigned);
            Relate(contact, unassigned);
            Relate(contact, Add("Shared"));
            // Not shared has no relation to the shared contact, so it appears in none of the three
            // lists.
            Add("Not shared");
            var share = new Parameters();
            share.Add("@id", Guid.NewGuid());
            share.Add("@userId", me);
            share.Add("@entityId", contact.Id);
            // The share row gives the user me the contact, so opportunities related to it reach
            // the shared list, except those me owns or is assigned to, as the expected lists show.
            Access.ExecuteCommand(@"INSERT INTO SharedEntity (CVid, CVuserId, CVentityType, CVentityId, CVisRemoved)
                                    VALUES (@id, @userId, 'Contact', @entityId, 0)", share);

            Assert.Equal(new[] { "Mine" }, Names(OpportunityOps.ReadAllFilteredCreatedByMeQuery(Access, null, None, None, me, DateTime.MinValue)));
            Assert.Equal(new[] { "Assigned" }, Names(OpportunityOps.ReadAllFilteredAssignedToMeQuery(Access, null, None, None, me, DateTime.MinValue)));
            Assert.Equal(new[] { "Shared", "Unassigned" }, Names(OpportunityOps.ReadAllFilteredSharedToMeQuery(Access, null, None, None, me, DateTime.MinValue)));
        }

        [Fact]
        public void ExpiringWithinATimeSpanSoonestFirst()
        {
            var now = DateTime.UtcNow;
            Add("In three days", expiry: now.AddDays(3));
            // A past expiry still counts as within the span, and it sorts first as the soonest
            // date.
            Add("Expired", expiry: now.AddDays(-1));
            Add("Tomorrow", expiry: now.AddDays(1));
            Add("Next month", expiry: now.AddDays(30));
            // The SQL minimum date marks no expiry and is expected to be left out, as is the date
            // beyond seven days.
            Add("No expiry", expiry: Constants.SqlMinimumDateTime);

            Assert.Equal(new[] { "Expired", "Tomorrow", "In three days" },
                         OpportunityOps.ReadAllFilteredQuery(Access, null, None, None, None, TimeSpan.FromDays(7)).Select(o => o.Name));
        }
    }
}
