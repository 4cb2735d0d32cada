/*
 * Provides static data access for opportunity records: reading, inserting and deleting them,
 * building filtered SQL selections, summing sale amounts, managing assignee rows and setting the
 * index-update flag. Every filtered query starts each optional filter as the always-true fragment
 * "1=1", so the fixed "AND {n}" slots in the SQL template stay valid when that filter is absent.
 * Guid lists are written into the SQL as quoted IN lists, while dates, entity ids and user ids in
 * the shared-to-me query go in as named parameters. The summary methods load the opportunity
 * property rows first, then run one total query for each matching stage or type and gather the
 * results under the property names. Delete and UpdateIndexField run the same stored command with
 * different index-update values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.ItemRelation;
using PELDEBEX.Library.CommonLibrary;
using Queries = PELDEBEX.ServerCluster.Opportunity.Queries;

namespace PELDEBEX.ServerCluster.Opportunity
{
    /// <summary>
    /// Holds no fields or state, so each call works only through the Access passed to it.
    /// </summary>
    public class OpportunityOps
    {
        #region Read
        /// <summary>
        /// Loads one opportunity by id through the generic entity DAO.
        /// </summary>
        public static Item.Opportunity Read(Access access, Guid oppId)
        {
            return EntityDao<Item.Opportunity>.Read(access, oppId);
        }
        #endregion

        #region Insert
        /// <summary>
        /// Before the insert, the entity's index-update property is reset, so a new row never
        /// carries over a flag value copied from another object.
        /// </summary>
        public static Guid Insert(Access access, Item.Opportunity opp)
        {
            
            // default(DBIndexUpdateMethod) is whichever enum member has the value zero.
            SetIndexUpdateMethod(opp, default(DBIndexUpdateMethod));
            
            // The Guid returned is whatever the DAO insert reports for the new row.
            return EntityDao<Item.Opportunity>.Insert(access, opp);
        }
        #endregion

        #region Delete
        /// <summary>
        /// Writes DeleteEvent into the index field through the same stored command that
        /// UpdateIndexField uses, and only then removes the entity, so the flag is set while the id
        /// still refers to an existing record.
        /// </summary>
        public static void Delete(Access access, Guid oppId)
        {
            // Update the Index Table

            var cmd = Queries.Opportunity.UpdateIndexField;

            var prms = new Parameters();
            // The names @id and @indexUpdate must match the placeholders in the stored command
            // text, and the enum goes in as its member name string.
            prms.Add("@id", oppId);
            prms.Add("@indexUpdate", DBIndexUpdateMethod.DeleteEvent.ToString());

            access.ExecuteCommand(cmd, prms);

            // Now Delete the Opportunity
            var opp = EntityDao<Item.Opportunity>.Read(access, oppId);

            // Removal is by id only; no transaction is opened here around the flag update and the
            // delete.
            EntityDao<Item.Opportunity>.Delete(access, oppId);
        }
        #endregion

        #region Read All
        public static IList<Item.Opportunity> ReadAll(Access access)
        {
            // Uses the long timeout because there is no filter and the whole table is read.
            return EntityDao<Item.Opportunity>.LoadAll(access, ConnectionTimeout.LongTimeout);
        }
        #endregion

        #region Read All Filtered Query

        /// <summary>
        /// Returns opportunities modified after modifiedAfter, not removed, matching the optional
        /// filters, and linked from entity through itemRelation with entity on the left and an
        /// Opportunity on the right. When parentEntity is given, each result must also be linked
        /// from the parent. An empty list turns its filter off, but a null list throws at Any(). A
        /// null entity throws when its type is read further down.
        /// </summary>
        public static IList<Item.Opportunity> ReadAllFilteredQuery(Access access, OpportunityClassification? oppClassification,IList<Guid> types, IList<Guid> stages, IList<Guid> users, EntityBase entity, EntityBase parentEntity, DateTime modifiedAfter)
        {
            // Each fragment stays "1=1" unless its filter is set, so "... AND 1=1 AND ..." leaves
            // the result unchanged.
            var typesIn = "1=1";
            var stagesIn = "1=1";
            var usersIn = "1=1";
            var oppClassificationIn = "1=1";
            if (oppClassification != null)
                oppClassificationIn = string.Format("{0}={1}", "CVclassification", (int)oppClassification);
            // For example, types holding two ids a and b gives "Opportunity.CVtype IN ('a', 'b')".
            if (types.Any())
                typesIn = string.Format("Opportunity.CVtype IN ({0})",
                                     string.Join(", ", types.Select(x => string.Format("'{0}'", x)).ToArray()));
            if (stages.Any())
                stagesIn = string.Format("Opportunity.CVstage IN ({0})",
                                         string.Join(", ", stages.Select(x => string.Format("'{0}'", x)).ToArray()));
            // The {0} appears twice, so a user matches either as a non-removed assignee or as the
            // owner. The LEFT OUTER JOIN keeps opportunities that have no assignee rows so owners
            // can still match them.
            if (users.Any())
                usersIn =
                    string.Format(
                        "((OpportunityAssignee.CVisRemoved = 0 AND OpportunityAssignee.CVuserId IN ({0})) OR Opportunity.CVownerId IN ({0}))",
                        string.Join(", ", users.Select(x => string.Format("'{0}'", x.ToString())).ToArray()));
            // DISTINCT collapses the duplicate rows that the assignee join produces when an
            // opportunity has several assignees.
            var query = @"SELECT DISTINCT Opportunity.*
                  FROM Opportunity
                  LEFT OUTER JOIN OpportunityAssignee  ON Opportunity.CVid = OpportunityAssignee.CVOpportunityId
                  WHERE (Opportunity.CVtimestamp > @modified) AND  (Opportunity.CVIsRemoved = 0) AND {0} AND {1} AND {2} AND {3} AND Opportunity.CVid IN 
                       (SELECT		O.CVid
                        FROM		Opportunity O, itemRelation A
                        WHERE	    A.CVleftType=@entityType AND A.CVleftId=@entityId AND
                                    A.CVisRemoved=0 AND A.CVrightType = 'Opportunity' AND
                                    O.CVid=A.CVrightId)
                ";
            // The arguments fill the slots in this order: types, stages, classification, users.
            query = string.Format(query, typesIn, stagesIn,oppClassificationIn,usersIn);
            var prms = new Parameters();

            // With a parent, the query built above is replaced entirely by one that requires two
            // relation rows, one from the parent and one from the entity.
            if (parentEntity!=null)
            {
                query = @"SELECT DISTINCT Opportunity.*
                  FROM Opportunity
                  LEFT OUTER JOIN OpportunityAssignee  ON Opportunity.CVid = OpportunityAssignee.CVOpportunityId
                  WHERE (Opportunity.CVtimestamp > @modified) AND (Opportunity.CVIsRemoved = 0) AND {0} AND {1} AND {2} AND {3} AND Opportunity.CVid IN 
                       (SELECT		O.CVid
                        FROM		Opportunity O, itemRelation A, itemRelation B
                        WHERE		A.CVleftType=@parentType AND A.CVleftId=@parentId AND
                                    A.CVisRemoved=0 AND A.CVrightType = 'Opportunity' AND
                                    B.CVleftType=@entityType AND B.CVleftId=@entityId AND
                                    B.CVisRemoved=0 AND B.CVrightType = 'Opportunity' AND
                                    Opportunity.CVid=A.CVrightId AND Opportunity.CVid=B.CVrightId)
                ";

                query = string.Format(query, typesIn, stagesIn, oppClassificationIn, usersIn);

                // The parent parameters are added only in this branch because only the
                // two-relation query refers to them.
                prms.Add("@parentType", parentEntity.EntityType.ToString());
                prms.Add("@parentId", parentEntity.Id);
            }
            prms.Add("@entityType", entity.EntityType.ToString());
            prms.Add("@entityId", entity.Id);
            // The comparison is strictly greater-than, so a row whose timestamp equals
            // modifiedAfter is left out.
            prms.Add("@modified", modifiedAfter);


            return EntityDao<Item.Opportunity>.LoadAll(access, query, prms, ConnectionTimeout.LongTimeout);

        }

        /// <summary>
        /// Same selection as the entity-based ReadAllFilteredQuery, but with no modified-after
        /// bound and with the rows ordered newest timestamp first. latestNumber is handed to the
        /// LoadAll overload together with this ordered query.
        /// </summary>
        public static IList<Item.Opportunity> ReadLatestTopFilteredQuery(Access access, OpportunityClassification? oppClassification, IList<Guid> types, IList<Guid> stages, IList<Guid> users, EntityBase entity, EntityBase parentEntity, int latestNumber)
        {
            var typesIn = "1=1";
            var stagesIn = "1=1";
            var usersIn = "1=1";
            var oppClassificationIn = "1=1";

            if (oppClassification != null)
                oppClassificationIn = string.Format("{0}={1}", "CVclassification", (int)oppClassification);
            if (types.Any())
                typesIn = string.Format("Opportunity.CVtype IN ({0})",
                                     string.Join(", ", types.Select(x => string.Format("'{0}'", x)).ToArray()));
            if (stages.Any())
                stagesIn = string.Format("Opportunity.CVstage IN ({0})",
                                         string.Join(", ", stages.Select(x => string.Format("'{0}'", x)).ToArray()));
            if (users.Any())
                usersIn =
                    string.Format(
                        "((OpportunityAssignee.CVisRemoved = 0 AND OpportunityAssignee.CVuserId IN ({0})) OR Opportunity.CVownerId IN ({0}))",
                        string.Join(", ", users.Select(x => string.Format("'{0}'", x.ToString())).ToArray()));
            // ORDER BY with SELECT DISTINCT works here because CVtimestamp is among the selected
            // columns of Opportunity.*.
            var query = @"SELECT DISTINCT Opportunity.*
                  FROM Opportunity
                  LEFT OUTER JOIN OpportunityAssignee  ON Opportunity.CVid = OpportunityAssignee.CVOpportunityId
                  WHERE   (Opportunity.CVIsRemoved = 0) AND {0} AND {1} AND {2} AND {3} AND Opportunity.CVid IN 
                       (SELECT		O.CVid
                        FROM		Opportunity O, itemRelation A
                        WHERE	    A.CVleftType=@entityType AND A.CVleftId=@entityId AND
                                    A.CVisRemoved=0 AND A.CVrightType = 'Opportunity' AND
                                    O.CVid=A.CVrightId)
                ORDER BY Opportunity.CVtimestamp DESC
                ";
            query = string.Format(query, typesIn, stagesIn, oppClassificationIn, usersIn);
            var prms = new Parameters();
            
            // As in the entity-based read, a parent swaps in the two-relation query and adds its
            // own parameters.
            if(parentEntity!=null)
            {
                query = @"SELECT DISTINCT Opportunity.*
                  FROM Opportunity
                  LEFT OUTER JOIN OpportunityAssignee  ON Opportunity.CVid = OpportunityAssignee.CVOpportunityId
                  WHERE  (Opportunity.CVIsRemoved = 0) AND {0} AND {1} AND {2} AND {3} AND Opportunity.CVid IN 
                       (SELECT		O.CVid
                        FROM		Opportunity O, itemRelation A, itemRelation B
                        WHERE		A.CVleftType=@parentType AND A.CVleftId=@parentId AND
                                    A.CVisRemoved=0 AND A.CVrightType = 'Opportunity' AND
                                    B.CVleftType=@entityType AND B.CVleftId=@entityId AND
                                    B.CVisRemoved=0 AND B.CVrightType = 'Opportunity' AND
                                    Opportunity.CVid=A.CVrightId AND Opportunity.CVid=B.CVrightId)
                ORDER BY Opportunity.CVtimestamp DESC
                ";

                query = string.Format(query, typesIn, stagesIn, oppClassificationIn, usersIn);

                prms.Add("@parentType", parentEntity.EntityType.ToString());
                prms.Add("@parentId", parentEntity.Id);
            }
            // No @modified parameter is added, since neither template here refers to it.
            prms.Add("@entityType", entity.EntityType.ToString());
            prms.Add("@entityId", entity.Id);
         
            return EntityDao<Item.Opportunity>.LoadAll(access, latestNumber, query, prms, ConnectionTimeout.LongTimeout);

        }

        /// <summary>
        /// Same filters and modified-after bound as the entity-based overload, but with no
        /// itemRelation restriction, so any matching opportunity is returned.
        /// </summary>
        public static IList<Item.Opportunity> ReadAllFilteredQuery(Access access, OpportunityClassification? oppClassification, IList<Guid> types, IList<Guid> stages, IList<Guid> users, DateTime modifiedAfter)
        {
            var typesIn = "1=1";
            var stagesIn = "1=1";
            var usersIn = "1=1";
            var oppClassificationIn= "1=1";

            if (oppClassification != null)
                oppClassificationIn = string.Format("{0}={1}", "CVclassification", (int)oppClassification);
            if (types.Any())
                typesIn = string.Format("Opportunity.CVtype IN ({0})", string.Join(", ", types.Select(x => string.Format("'{0}'", x)).ToArray()));
            if (stages.Any())
                stagesIn = string.Format("Opportunity.CVstage IN ({0})", string.Join(", ", stages.Select(x => string.Format("'{0}'", x)).ToArray()));
            if (users.Any())
                usersIn = string.Format("((OpportunityAssignee.CVisRemoved = 0 AND OpportunityAssignee.CVuserId IN ({0})) OR Opportunity.CVownerId IN ({0}))", string.Join(", ", users.Select(x => string.Format("'{0}'", x.ToString())).ToArray()));

            var query = string.Format(@"SELECT DISTINCT Opportunity.*
                  FROM Opportunity
                  LEFT OUTER JOIN OpportunityAssignee  ON Opportunity.CVid = OpportunityAssignee.CVOpportunityId
                  WHERE (Opportunity.CVtimestamp > @modified) AND (Opportunity.CVIsRemoved = 0) AND {0} AND {1} AND {2} AND {3}
                ", typesIn, stagesIn, oppClassificationIn, usersIn);

            var param = new Parameters();
            param.Add("@modified", modifiedAfter);

            return EntityDao<Item.Opportunity>.LoadAll(access, query, param, ConnectionTimeout.LongTimeout);
        }


        /// <summary>
        /// Restricts the results to opportunities owned by userId. The assignee join remains, but
        /// no condition uses it, and DISTINCT removes the repeats it causes.
        /// </summary>
        public static IList<Item.Opportunity> ReadAllFilteredCreatedByMeQuery(Access access, OpportunityClassification? oppClassification, IList<Guid> types, IList<Guid> stages, Guid userId, DateTime modifiedAfter)
        {
            var typesIn = "1=1";
            var stagesIn = "1=1";
            var oppclassificationIn = "1=1";
            
            if (oppClassification != null)
                oppclassificationIn = string.Format("{0}={1}", "CVclassification", (int)oppClassification);
            if (types.Any())
                typesIn = string.Format("Opportunity.CVtype IN ({0})", string.Join(", ", types.Select(x => string.Format("'{0}'", x)).ToArray()));
            if (stages.Any())
                stagesIn = string.Format("Opportunity.CVstage IN ({0})", string.Join(", ", stages.Select(x => string.Format("'{0}'", x)).ToArray()));

            // The user filter is always set here, so the users slot is never "1=1".
            var usersIn = string.Format("(Opportunity.CVownerId = '{0}')", userId);

            var query = string.Format(@"
                SELECT DISTINCT Opportunity.*
                  FROM Opportunity
                  LEFT OUTER JOIN OpportunityAssignee  ON Opportunity.CVid = OpportunityAssignee.CVOpportunityId
                  WHERE (Opportunity.CVtimestamp > @modified) AND (Opportunity.CVIsRemoved = 0) AND {0} AND {1} AND {2} AND {3}",
                typesIn, stagesIn, oppclassificationIn, usersIn);

            var param = new Parameters();
            param.Add("@modified", modifiedAfter);

            return EntityDao<Item.Opportunity>.LoadAll(access, query, param, ConnectionTimeout.LongTimeout);
        }


        /// <summary>
        /// Restricts the results to opportunities where userId has a non-removed assignee row.
        /// Ownership is not checked, so an owner who is not also an assignee gets no match.
        /// </summary>
        public static IList<Item.Opportunity> ReadAllFilteredAssignedToMeQuery(Access access, OpportunityClassification? oppClassification, IList<Guid> types, IList<Guid> stages, Guid userId, DateTime modifiedAfter)
        {
            var typesIn = "1=1";
            var stagesIn = "1=1";
            var oppClassificationIn = "1=1";

            if (oppClassification != null)
                oppClassificationIn = string.Format("{0}={1}", "CVclassification", (int)oppClassification);
            if (types.Any())
                typesIn = string.Format("Opportunity.CVtype IN ({0})", string.Join(", ", types.Select(x => string.Format("'{0}'", x)).ToArray()));
            if (stages.Any())
                stagesIn = string.Format("Opportunity.CVstage IN ({0})", string.Join(", ", stages.Select(x => string.Format("'{0}'", x)).ToArray()));

            // As in the users filter elsewhere, removed assignee rows do not count.
            var usersIn = string.Format("(OpportunityAssignee.CVisRemoved = 0 AND OpportunityAssignee.CVuserId = '{0}')", userId);

            var query = string.Format(@"
                SELECT DISTINCT Opportunity.*
                  FROM Opportunity
                  LEFT OUTER JOIN OpportunityAssignee  ON Opportunity.CVid = OpportunityAssignee.CVOpportunityId
                  WHERE (Opportunity.CVtimestamp > @modified) AND (Opportunity.CVIsRemoved = 0) AND {0} AND {1} AND {2} AND {3}",
                typesIn, stagesIn, oppClassificationIn, usersIn);

            var param = new Parameters();
            param.Add("@modified", modifiedAfter);

            return EntityDao<Item.Opportunity>.LoadAll(access, query, param, ConnectionTimeout.LongTimeout);
        }


        /// <summary>
        /// Finds opportunities the user reaches only through sharing: the opportunity is linked
        /// through a live relation from a contact, company or project that a live sharedentity row
        /// shares with userId, the user is not the owner, and the user has no live assignee row for
        /// it.
        /// </summary>
        public static IList<Item.Opportunity> ReadAllFilteredSharedToMeQuery(Access access, OpportunityClassification? oppClassification, IList<Guid> types, IList<Guid> stages, Guid userId, DateTime modifiedAfter)
        {
            var typesIn = "1=1";
            var stagesIn = "1=1";
            var usersIn = "1=1";
            var oppClassificationIn = "1=1";
            // The first statement collects the distinct linked opportunity ids into the temporary
            // table #OppItem. Both statements go out as one batch, so the table exists in the
            // session when the SELECT reads it and is dropped at the end.
            const string itemrelationsql = @"SELECT distinct CVrightId
                    INTO #OppItem
                    FROM  ItemRelation where  CVisRemoved=0 and CVrightType='Opportunity' and 
	                ( 
	                    (CVleftType = 'Contact' and
	                    CVleftId in 
	                    (select CVentityId from sharedentity
	                    where CVuserId=@userId and CVentityType='Contact' and CVisRemoved=0))
	  
                    or  
		                (CVleftType = 'Company' and
                        CVleftId in 
                        (select CVentityId from sharedentity
                        where CVuserId=@userId and CVentityType='Company'and CVisRemoved=0))
                    or
		                (CVleftType = 'Project' and
                        CVleftId in 
                        (select CVentityId from sharedentity
                        where CVuserId=@userId and CVentityType='Project'and CVisRemoved=0)))
                  ";
            if (oppClassification != null)
                oppClassificationIn = string.Format("{0}={1}", "CVclassification", (int)oppClassification);
            // These fragments use the alias "O." because this query names Opportunity as O and has
            // no assignee join.
            if (types.Any())
                typesIn = string.Format("O.CVtype IN ({0})", string.Join(", ", types.Select(x => string.Format("'{0}'", x)).ToArray()));
            if (stages.Any())
                stagesIn = string.Format("O.CVstage IN ({0})", string.Join(", ", stages.Select(x => string.Format("'{0}'", x)).ToArray()));

            var query = string.Format(itemrelationsql + @"
                    SELECT DISTINCT O.*
                    FROM Opportunity O                 
                     WHERE (O.CVtimestamp > @modified) AND (O.CVIsRemoved = 0) AND {0} AND {1} AND {2}
                    and O.CVownerId <> @userId
				    and O.cvid in
				    (
					    select distinct cvrightid from #OppItem
				    ) 
					and O.CVid not in 
					(
					select CVopportunityId from OpportunityAssignee where OpportunityAssignee.CVuserId = @userId and OpportunityAssignee.CVisRemoved = 0
					)

                    DROP TABLE #OppItem
                ", typesIn, stagesIn, oppClassificationIn, usersIn);

            var param = new Parameters();
            param.Add("@modified", modifiedAfter);
            // The single @userId parameter serves both the sharing lookup and the owner and
            // assignee exclusions.
            param.Add("@userId", userId);

            return EntityDao<Item.Opportunity>.LoadAll(access, query, param, ConnectionTimeout.LongTimeout);
        }
        /// <summary>
        /// Returns opportunities whose expiry falls before now plus expiryTimeSpan, soonest expiry
        /// first. Expiries that have already passed are included, because the lower bound is only
        /// the SQL minimum date.
        /// </summary>
        public static IList<Item.Opportunity> ReadAllFilteredQuery(Access access, OpportunityClassification? oppClassification, IList<Guid> types, IList<Guid> stages, IList<Guid> users, TimeSpan expiryTimeSpan)
        {
            var typesIn = "1=1";
            var stagesIn = "1=1";
            var usersIn = "1=1";
            var oppClassificationIn = "1=1";

            if (oppClassification != null)
                oppClassificationIn = string.Format("{0}={1}", "CVclassification", (int)oppClassification);
            if (types.Any())
                typesIn = string.Format("Opportunity.CVtype IN ({0})",
                                     string.Join(", ", types.Select(x => string.Format("'{0}'", x)).ToArray()));
            if (stages.Any())
                stagesIn = string.Format("Opportunity.CVstage IN ({0})",
                                         string.Join(", ", stages.Select(x => string.Format("'{0}'", x)).ToArray()));
            if (users.Any())
                usersIn =
                    string.Format(
                        "((OpportunityAssignee.CVisRemoved = 0 AND OpportunityAssignee.CVuserId IN ({0})) OR Opportunity.CVownerId IN ({0}))",
                        string.Join(", ", users.Select(x => string.Format("'{0}'", x.ToString())).ToArray()));
            var query = @"SELECT DISTINCT Opportunity.*
                  FROM Opportunity
                  LEFT OUTER JOIN OpportunityAssignee  ON Opportunity.CVid = OpportunityAssignee.CVOpportunityId
                  WHERE (Opportunity.CVexpiryDate > @minDate) AND (Opportunity.CVexpiryDate < @expiry) AND (Opportunity.CVIsRemoved = 0) AND {0} AND {1} AND {2} AND {3}
                    ORDER BY Opportunity.CVexpiryDate ASC
                ";
            query = string.Format(query, typesIn, stagesIn, oppClassificationIn, usersIn);
            // The cutoff comes from UtcNow, so it does not depend on the server's local time zone.
            // For example, a span of seven days gives a cutoff exactly seven days after the
            // current UTC instant.
            var expiry = DateTime.UtcNow + expiryTimeSpan;
            var prms = new Parameters();
            prms.Add("@expiry", expiry);
            prms.Add("@minDate", Constants.SqlMinimumDateTime);
            return EntityDao<Item.Opportunity>.LoadAll(access, query, prms, ConnectionTimeout.LongTimeout);

        }
        #endregion

        #region Read Total Opportunities By Stage
        /// <summary>
        /// Sums sale amounts per stage for the given users. Stages that are removed or marked
        /// completed-lost are skipped, while won stages are still counted. One total query runs for
        /// each remaining stage, and no type or classification filter is applied.
        /// </summary>
        public static IDictionary<string, double> ReadTotalOpportunitiesByStage(Access access, IList<Guid> users, DateRange range)
        {
            IDictionary<string, double> totalOpportunitiesByStage = new Dictionary<string, double>();
            // The stage rows are visited in ascending Order.
            var opportunityProperties = EntityDao<OpportunityProperty>.LoadAll(access, ConnectionTimeout.LongTimeout).OrderBy(x => x.Order);
            foreach (var opportunityProperty in opportunityProperties)
            {
                if (opportunityProperty.PropertyType != OpportunityPropertyType.Stage || opportunityProperty.IsRemoved ||opportunityProperty.IsCompletedLost)
                    continue;
                var stageIds = new List<Guid>();
                stageIds.Add(opportunityProperty.Id);
                double totalOpporunitiesStage=0;
                // A range whose start date equals the SQL minimum date means no date bound, so the
                // query without expiry limits is used.
                if (range.Start.Date== Constants.SqlMinimumDateTime.Date)
                    totalOpporunitiesStage = ReadOpportunityTotalQuery(access, null, new List<Guid>(), stageIds, users);
                else
                    totalOpporunitiesStage = ReadOpportunityTotalByDateQuery(access, null, new List<Guid>(), stageIds, users, range);
                // Dictionary.Add throws if two counted stages share the same name.
                totalOpportunitiesByStage.Add(opportunityProperty.Name, totalOpporunitiesStage);
            }
            return totalOpportunitiesByStage;
        }
        #endregion

        #region ReadTotalSales
        /// <summary>
        /// A null ranges list returns an empty dictionary. Each range is keyed by its ToString()
        /// text, and the indexer assignment means ranges with equal text overwrite one another, so
        /// the last one wins.
        /// </summary>
        public static IDictionary<string, double> ReadTotalSales(Access access, Guid user, IList<DateRange> ranges)
        {
            IDictionary<string, double> total = new Dictionary<string, double>();
            if (ranges == null)
                return total;

            foreach (var range in ranges)
            {
                total[range.ToString()] = ReadTotalSales(access, user, range);
            }
            return total;
        }

        /// <summary>
        /// Sums CVsaleAmount for one user's opportunities, as owner or as a non-removed assignee,
        /// that are not removed, sit in a live completed-won stage, use the live default currency,
        /// and have an expiry within the range. Amounts in any other currency are left out, not
        /// converted.
        /// </summary>
        private static double ReadTotalSales(Access access, Guid user, DateRange range)
        {
            var usersIn =
                     string.Format(
                         "((OpportunityAssignee.CVisRemoved = 0 AND OpportunityAssignee.CVuserId IN ('{0}')) OR Opportunity.CVownerId IN ('{0}'))",
                         user.ToString());
            // The inner SELECT DISTINCT gathers the ids first, so an opportunity joined to several
            // assignee rows is summed only once.
            var query = string.Format(@"SELECT sum (CVsaleAmount)
from OPPortunity
where cvid in 
(
SELECT distinct Opportunity.CVid
  FROM [dbo].[Opportunity]
  left outer JOIN OpportunityAssignee  ON Opportunity.CVid = OpportunityAssignee.CVOpportunityId
  join  OpportunityProperty on Opportunity.CVstage = OpportunityProperty.CVid 
  join  Currency on Opportunity.CVcurrency = Currency.CVid 
  where Currency.CVIsDefault = 1 AND Currency.CVisRemoved = 0 
  AND OpportunityProperty.CVisCompletedWon = 1 AND OpportunityProperty.CVisRemoved =0
  AND  {0}  
  AND Opportunity.CVexpiryDate >= @startDate AND Opportunity.CVexpiryDate < @endDate
    AND (Opportunity.CVIsRemoved = 0)
)
                ", usersIn);
            var startDate = range.Start;
            // The end bound is exclusive and moved one day later, so the whole of the range's last
            // day counts. An End at midnight of day D gives a bound of midnight of day D+1.
            var endDate = range.End.AddDays(1);
            var prms = new Parameters();
            prms.Add("@startDate", startDate);
            prms.Add("@endDate", endDate);
            return EntityDao.Load<double>(access, query, prms, ConnectionTimeout.DefaultTimeout);
        }
        #endregion

        #region Read Total Sales By Type
        /// <summary>
        /// Sums sale amounts in completed-won stages for each Type property, using one total query
        /// per type.
        /// </summary>
        public static IDictionary<string, double> ReadTotalSalesByType(Access access, IList<Guid> users, DateRange range)
        {
            IDictionary<string, double> totalSalesByType = new Dictionary<string, double>();
            var opportProperties = EntityDao<OpportunityProperty>.LoadAll(access, ConnectionTimeout.LongTimeout);
            // If no stage is marked completed-won, this list is empty, the stage filter falls back
            // to "1=1", and every stage is counted.
            var wonOpporunityProperties = EntityDao<OpportunityProperty>.LoadAll(access, ConnectionTimeout.LongTimeout).Where(t => t.PropertyType == OpportunityPropertyType.Stage && t.IsCompletedWon);
            var wonOpporunityPropertyIds = wonOpporunityProperties.Select(t => t.Id).ToList();
            foreach (var opportunityProperty in opportProperties)
            {
                if (opportunityProperty.PropertyType != OpportunityPropertyType.Type)
                    continue;
                var typeIds = new List<Guid>();
                typeIds.Add(opportunityProperty.Id);

                double totalOpporunitiesType = 0;
                // As in ReadTotalOpportunitiesByStage, a start date equal to the SQL minimum date
                // selects the total with no date limits.
                if (range.Start.Date == Constants.SqlMinimumDateTime.Date)
                    totalOpporunitiesType = ReadOpportunityTotalQuery(access, null, typeIds, wonOpporunityPropertyIds, users);
                else
                    totalOpporunitiesType = ReadOpportunityTotalByDateQuery(access, null, typeIds, wonOpporunityPropertyIds, users, range);

                
                // Types that share a name are added into one entry instead of making Add throw.
                if (!totalSalesByType.ContainsKey(opportunityProperty.Name))
                    totalSalesByType.Add(opportunityProperty.Name, totalOpporunitiesType);
                else
                    totalSalesByType[opportunityProperty.Name] = totalSalesByType[opportunityProperty.Name] + totalOpporunitiesType;


            }
            return totalSalesByType;
        }
        #endregion

        #region Read Total Opps By Type

        /// <summary>
        /// This sums sale amounts per type for stages that are neither won nor lost, meaning open
        /// opportunities. As in ReadTotalSalesByType, types with the same name are added into one
        /// entry.
        /// </summary>
        public static IDictionary<string, double> ReadTotalOppsByType(Access access, IList<Guid> users, DateRange range)
        {
            IDictionary<string, double> totalOppsByType = new Dictionary<string, double>();
            var opportProperties = EntityDao<OpportunityProperty>.LoadAll(access, ConnectionTimeout.LongTimeout);
            // Open stages are those of type Stage that are neither completed-won nor
            // completed-lost. If there are none, the empty list turns the stage filter off, just
            // as in ReadTotalSalesByType.
            var openOpporunityProperties = EntityDao<OpportunityProperty>.LoadAll(access, ConnectionTimeout.LongTimeout).Where(t => t.PropertyType == OpportunityPropertyType.Stage && !t.IsCompletedWon && !t.IsCompletedLost);
            var openOpporunityPropertyIds = openOpporunityProperties.Select(t => t.Id).ToList();
            foreach (var opportunityProperty in opportProperties)
            {
                if (opportunityProperty.PropertyType != OpportunityPropertyType.Type)
                    continue;
                var typeIds = new List<Guid>();
                typeIds.Add(opportunityProperty.Id);

                double totalOpporunitiesType = 0;
                if (range.Start.Date == Constants.SqlMinimumDateTime.Date)
                    totalOpporunitiesType = ReadOpportunityTotalQuery(access, null, typeIds, openOpporunityPropertyIds, users);
                else
                    totalOpporunitiesType = ReadOpportunityTotalByDateQuery(access, null, typeIds, openOpporunityPropertyIds, users, range);
                if (!totalOppsByType.ContainsKey(opportunityProperty.Name))
                    totalOppsByType.Add(opportunityProperty.Name, totalOpporunitiesType);
                else
                    totalOppsByType[opportunityProperty.Name] = totalOppsByType[opportunityProperty.Name] + totalOpporunitiesType;
            }
            return totalOppsByType;
        }

        /// <summary>
        /// Returns a single sum of CVsaleAmount over live, default-currency opportunities that
        /// match the optional filters and have an expiry in the range. It is the dated counterpart
        /// of ReadOpportunityTotalQuery and is shared by the per-stage and per-type summaries.
        /// </summary>
        public static double ReadOpportunityTotalByDateQuery(Access access, OpportunityClassification? oppClassification, IList<Guid> types, IList<Guid> stages, IList<Guid> users, DateRange range)
        {
            var typesIn = "1=1";
            var stagesIn = "1=1";
            var usersIn = "1=1";
            var oppClassificationIn = "1=1";

            if (oppClassification != null)
                oppClassificationIn = string.Format("{0}={1}", "CVclassification", (int)oppClassification);
            if (types.Any())
                typesIn = string.Format("Opportunity.CVtype IN ({0})", string.Join(", ", types.Select(x => string.Format("'{0}'", x)).ToArray()));
            if (stages.Any())
                stagesIn = string.Format("Opportunity.CVstage IN ({0})", string.Join(", ", stages.Select(x => string.Format("'{0}'", x)).ToArray()));
            if (users.Any())
                usersIn = string.Format("((OpportunityAssignee.CVisRemoved = 0 AND OpportunityAssignee.CVuserId IN ({0})) OR Opportunity.CVownerId IN ({0}))", string.Join(", ", users.Select(x => string.Format("'{0}'", x.ToString())).ToArray()));

            // The ids are collected with DISTINCT in a subquery before summing, so multiple
            // assignee rows cannot count one opportunity more than once.
            var query = string.Format(@"
SELECT sum (CVsaleAmount)
from OPPortunity
where cvid in 
(
                SELECT DISTINCT Opportunity.CVId
                FROM Opportunity
                LEFT OUTER JOIN OpportunityAssignee  ON Opportunity.CVid = OpportunityAssignee.CVOpportunityId
                join  Currency on Opportunity.CVcurrency = Currency.CVid 
                where Currency.CVIsDefault = 1 AND Currency.CVisRemoved = 0
                AND (Opportunity.CVexpiryDate >= @startDate AND Opportunity.CVexpiryDate < @endDate) 
                AND (Opportunity.CVIsRemoved = 0) AND {0} AND {1} AND {2} AND {3}                
)
                ", typesIn, stagesIn, oppClassificationIn, usersIn);
            var startDate = range.Start;
            // The same exclusive end bound one day after range.End as in the private
            // ReadTotalSales.
            var endDate = range.End.AddDays(1);
            var prms = new Parameters();
            prms.Add("@startDate", startDate);
            prms.Add("@endDate", endDate);
            return EntityDao.Load<double>(access, query, prms, ConnectionTimeout.DefaultTimeout);
        }

        /// <summary>
        /// Same sum as ReadOpportunityTotalByDateQuery but with no expiry bounds.
        /// </summary>
        public static double ReadOpportunityTotalQuery(Access access, OpportunityClassification? oppClassification, IList<Guid> types, IList<Guid> stages, IList<Guid> users)
        {
            var typesIn = "1=1";
            var stagesIn = "1=1";
            var usersIn = "1=1";
            var oppClassificationIn = "1=1";

            if (oppClassification != null)
                oppClassificationIn = string.Format("{0}={1}", "CVclassification", (int)oppClassification);
            if (types.Any())
                typesIn = string.Format("Opportunity.CVtype IN ({0})", string.Join(", ", types.Select(x => string.Format("'{0}'", x)).ToArray()));
            if (stages.Any())
                stagesIn = string.Format("Opportunity.CVstage IN ({0})", string.Join(", ", stages.Select(x => string.Format("'{0}'", x)).ToArray()));
            if (users.Any())
                usersIn = string.Format("((OpportunityAssignee.CVisRemoved = 0 AND OpportunityAssignee.CVuserId IN ({0})) OR Opportunity.CVownerId IN ({0}))", string.Join(", ", users.Select(x => string.Format("'{0}'", x.ToString())).ToArray()));

            var query = string.Format(@"
SELECT sum (CVsaleAmount)
from OPPortunity
where cvid in 
(
                SELECT DISTINCT Opportunity.CVId
                FROM Opportunity
                LEFT OUTER JOIN OpportunityAssignee  ON Opportunity.CVid = OpportunityAssignee.CVOpportunityId
                join  Currency on Opportunity.CVcurrency = Currency.CVid 
                where Currency.CVIsDefault = 1 AND Currency.CVisRemoved = 0                
                AND (Opportunity.CVIsRemoved = 0) AND {0} AND {1} AND {2} AND {3}                
)
                ", typesIn, stagesIn, oppClassificationIn, usersIn);
            // Null is passed for parameters because this query contains no @ placeholders.
            return EntityDao.Load<double>(access, query, null, ConnectionTimeout.DefaultTimeout);
        }
        #endregion
     
        #region Set Index UpdateMethod
        /// <summary>
        /// Uses reflection to set the entity's index-update property without naming it. Only public
        /// instance properties whose type is exactly DBIndexUpdateMethod match, so a nullable one
        /// would not. The first match is set, and if none exists nothing happens.
        /// </summary>
        private static void SetIndexUpdateMethod(Item.Opportunity item, DBIndexUpdateMethod updateMethod)
        {
            // GetProperties does not guarantee an order, so with more than one matching property
            // the one that gets set is not fixed.
            var properties = item.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

            foreach (var property in properties)
            {
                if (property.PropertyType == typeof(DBIndexUpdateMethod))
                {
                    // SetValue throws if the matched property has no public setter.
                    property.SetValue(item, updateMethod, null);
                    return;
                }
            }
        }
        #endregion

        #region Assignee

        /// <summary>
        /// Returns the user ids from assignee rows that are not marked removed.
        /// </summary>
        public static IList<Guid> GetAssignees(Access access, Guid id)
        {
            var queryParameters = new Parameters();
            queryParameters.Add("@Id", id);
            return EntityDao.LoadAll<Guid>(access, "SELECT CVuserId FROM OpportunityAssignee WHERE CVopportunityId = @Id AND CVisRemoved=0", queryParameters, ConnectionTimeout.LongTimeout);
        }

        /// <summary>
        /// No existing row is looked up first, so repeating the call for the same pair inserts
        /// another row. The DISTINCT in the filtered reads keeps such repeats from duplicating
        /// opportunities.
        /// </summary>
        public static void AssignToUser(Access access, Guid oppId, Guid assignedUserId)
        {
            var opportunityAssignee = new OpportunityAssignee { OpportunityId = oppId, UserId = assignedUserId };
            EntityDao<OpportunityAssignee>.Insert(access, opportunityAssignee);
        }

        /// <summary>
        /// Loads every assignee row for the opportunity, including rows already marked removed, and
        /// passes each to the DAO delete, one call per row.
        /// </summary>
        public static void ClearAssignees(Access access, Guid oppId)
        {
            var queryParameters = new Parameters();
            queryParameters.Add("@Id", oppId);
            var list = EntityDao<OpportunityAssignee>.LoadAll(access, "SELECT * FROM OpportunityAssignee WHERE CVopportunityId = @Id", queryParameters, ConnectionTimeout.LongTimeout);

            foreach (var assignee in list)
            {
                EntityDao<OpportunityAssignee>.Delete(access, assignee);
            }
        }
        #endregion


        /// <summary>
        /// Loads the index entries whose stored update flag equals indexUpdate, passed as the enum
        /// name string.
        /// </summary>
        public static IList<OpportunityIndex> GetOpportunitiesForIndex(Access access, DBIndexUpdateMethod indexUpdate)
        {
            // The using block ends only after LoadAll returns, so whatever the timer records on
            // disposal covers the query. The label includes the enum name so that different flags
            // are told apart.
            using (var measureExecutionTime = new MeasureExecutionTime(String.Format("GetOpportunitiesForIndex:{0}", indexUpdate)))
            {

                var parameters = new Parameters();
                var query = Queries.Opportunity.OpportunityIndexItemLoadByIndexUpdateQuery;
                parameters.Add("@indexUpdate", indexUpdate.ToString());
                
                return EntityDao.LoadAll<OpportunityIndex>(access, query, parameters, ConnectionTimeout.LongTimeout);
            }
        }

        public static IList<Guid> GetAllRequireIndexOpportunityIdsQuery(Access access)
        {
            var query = Queries.Opportunity.GetAllRequireIndexOpportunityIdsQuery;
            var parameters = new Parameters();
            parameters.Add("@indexUpdate1", DBIndexUpdateMethod.UpdateExistingEvent.ToString());
            parameters.Add("@indexUpdate2", DBIndexUpdateMethod.CreateNewEvent.ToString());

            return EntityDao.LoadAll<Guid>(access, query, parameters, ConnectionTimeout.LongTimeout);
        }

        /// <summary>
        /// Marks the opportunity with UpdateExistingEvent using the same stored command that Delete
        /// runs with DeleteEvent.
        /// </summary>
        public static void UpdateIndexField(Access access, Guid id)
        {
            var cmd = Queries.Opportunity.UpdateIndexField;
            var prms = new Parameters();
            prms.Add("@id", id);
            prms.Add("@indexUpdate", DBIndexUpdateMethod.UpdateExistingEvent.ToString());
            access.ExecuteCommand(cmd, prms);
        }
    }
}
