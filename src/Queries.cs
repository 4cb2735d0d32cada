/*
 * Holds the SQL text used by the opportunity code, grouped by the table it mainly reads. Numbered
 * {0}, {1} and so on are not valid SQL and must be replaced by condition text before a statement
 * runs, while @-names are bound as parameters. Each ReadAllFiltered query keeps only non-removed
 * opportunities. Most of them join OpportunityAssignee and add DISTINCT, so substituted conditions
 * can test assignee columns without repeating an opportunity.
 */
namespace PELDEBEX.ServerCluster.Opportunity
{
    public class Queries
    {
        public class Currency
        {
            /// <summary>
            /// Counts opportunities using the currency; unlike the stage and type counts, removed
            /// opportunities are counted too. COUNT gives 0, not NULL, when nothing matches.
            /// </summary>
            public const string ListAllOpportunitiesWithCurrency =
                @"SELECT Count(CVid) FROM Opportunity
                  WHERE CVcurrency=@currencyId";
        }

        public class OpportunityProperty
        {
            /// <summary>
            /// Counts non-removed opportunities at this stage; IsInUse treats any result above 0 as
            /// in use, so one opportunity is enough.
            /// </summary>
            public const string ListAllOpportunitiesWithStage =
                @"SELECT Count(CVid) FROM Opportunity
                  WHERE CVstage=@propertyId and CVIsremoved = 0";

            /// <summary>
            /// The same count against the type column.
            /// </summary>
            public const string ListAllOpportunitiesWithType =
                @"SELECT Count(CVid) FROM Opportunity
                  WHERE CVtype=@propertyId and CVIsremoved = 0";
        }

        public class Opportunity
        {     
            /// <summary>
            /// Sets the marker column that the two index-related queries below select on, for one
            /// opportunity.
            /// </summary>
            public static string UpdateIndexField = "UPDATE Opportunity SET CVindexUpdate = @indexUpdate WHERE CVid = @id";
            /// <summary>
            /// Only assignments that are not removed, returned as user ids.
            /// </summary>
            public const string GetAssignees = "SELECT CVuserId FROM OpportunityAssignee WHERE CVopportunityId = @Id AND CVisRemoved=0";
            /// <summary>
            /// Every assignee row of the opportunity, removed assignments included.
            /// </summary>
            public const string LoadAllAssigneeByOppId = "SELECT * FROM OpportunityAssignee WHERE CVopportunityId = @Id"; 
            public const string ReadAllFilteredQuery2 =
                @"SELECT DISTINCT Opportunity.*
                  FROM Opportunity
                  LEFT OUTER JOIN OpportunityAssignee  ON Opportunity.CVid = OpportunityAssignee.CVOpportunityId
                  WHERE (Opportunity.CVtimestamp > @modified) AND  (Opportunity.CVIsRemoved = 0) AND {0} AND {1} AND {2} AND {3} AND Opportunity.CVid IN 
                       (SELECT		O.CVid
                        FROM		Opportunity O, itemRelation A
                        WHERE	    A.CVleftType=@entityType AND A.CVleftId=@entityId AND
                                    A.CVisRemoved=0 AND A.CVrightType = 'Opportunity' AND
                                    O.CVid=A.CVrightId)
                ";

            public const string ReadAllFilteredQuery =
                @"SELECT DISTINCT Opportunity.*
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

            /// <summary>
            /// No relation requirement here; beyond the change-time and removal filters, narrowing
            /// comes only from the four substituted conditions.
            /// </summary>
            public const string ReadAllFilteredQuery3 =
               @"SELECT DISTINCT Opportunity.*
                  FROM Opportunity
                  LEFT OUTER JOIN OpportunityAssignee  ON Opportunity.CVid = OpportunityAssignee.CVOpportunityId
                  WHERE (Opportunity.CVtimestamp > @modified) AND (Opportunity.CVIsRemoved = 0) AND {0} AND {1} AND {2} AND {3}
                ";
            public const string ReadAllFilteredQuery4 =
              @"SELECT DISTINCT Opportunity.*
                  FROM Opportunity
                  LEFT OUTER JOIN OpportunityAssignee  ON Opportunity.CVid = OpportunityAssignee.CVOpportunityId
                  WHERE (Opportunity.CVexpiryDate > @minDate) AND (Opportunity.CVexpiryDate < @expiry) AND (Opportunity.CVIsRemoved = 0) AND {0} AND {1} AND {2} AND {3}
                    ORDER BY Opportunity.CVexpiryDate ASC
                ";

            public const string ReadTotalSalesQuery =
               @"SELECT sum (CVsaleAmount)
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
                ";

            /// <summary>
            /// The same default-currency total over the half-open range, without the won-stage
            /// requirement and with four placeholders.
            /// </summary>
            public const string ReadAllFilteredQuery5 =
              @"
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
                ";

            /// <summary>
            /// As ReadAllFilteredQuery5 but with no expiry range.
            /// </summary>
            public const string ReadAllFilteredQuery6 =
              @"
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
                ";

            /// <summary>
            /// ReadAllFilteredQuery2 without the change-time filter, newest timestamp first.
            /// </summary>
            public const string ReadAllFilteredQuery7 =
                @"SELECT DISTINCT Opportunity.*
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

            /// <summary>
            /// ReadAllFilteredQuery without the change-time filter, newest timestamp first.
            /// </summary>
            public const string ReadAllFilteredQuery8 =
                @"SELECT DISTINCT Opportunity.*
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

            public static string GetAllRequireIndexOpportunityIdsQuery = 
                @"SELECT CVid
                    FROM Opportunity
                    WHERE CVindexUpdate=@indexUpdate1 AND  CVid IN
                    (
                        SELECT CVrightId FROM ItemRelation WHERE CVrightType='Opportunity' AND CVisRemoved=0
                    )
                UNION
                SELECT CVid
                    FROM Opportunity
                    WHERE CVindexUpdate=@indexUpdate2 AND  CVid IN
                    (
                        SELECT CVrightId FROM ItemRelation WHERE CVrightType='Opportunity' AND CVisRemoved=0
                    )";

            /// <summary>
            /// DISTINCT collapses rows repeated when an opportunity has several relations, and TOP
            /// 100 caps a call at 100 rows; with no ORDER BY, which 100 come back is not fixed.
            /// </summary>
            public static string OpportunityIndexItemLoadByIndexUpdateQuery =
                @"SELECT distinct TOP 100 O.CVid, CVname, CVexpiryDate, CVstage, O.CVtype, CVownerId, CVsaleAmount, CVcurrency, 
                CVcampaignId, CVcomment, CVprobability, CVclassification, CVinvoice                
                FROM ItemRelation I
                Inner JOIN  Opportunity O
                ON I.cvrightid = O.CVid AND I.CVrightType='Opportunity' AND I.CVisRemoved=0                
                WHERE O.CVindexUpdate=@indexUpdate";

            public const string ReadAllFilteredQuerySharedToMe =
              @"SELECT distinct CVrightId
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
                ";

            /// <summary>
            /// Same text as ReadAllFilteredQuery3; only the substituted conditions can set this
            /// query apart.
            /// </summary>
            public const string ReadAllFilteredQueryAssignedToMe =
              @"
                SELECT DISTINCT Opportunity.*
                  FROM Opportunity
                  LEFT OUTER JOIN OpportunityAssignee  ON Opportunity.CVid = OpportunityAssignee.CVOpportunityId
                  WHERE (Opportunity.CVtimestamp > @modified) AND (Opportunity.CVIsRemoved = 0) AND {0} AND {1} AND {2} AND {3}";

            public const string ReadAllFilteredQuerCreatedByMe =
              @"
                SELECT DISTINCT Opportunity.*
                  FROM Opportunity
                  LEFT OUTER JOIN OpportunityAssignee  ON Opportunity.CVid = OpportunityAssignee.CVOpportunityId
                  WHERE (Opportunity.CVtimestamp > @modified) AND (Opportunity.CVIsRemoved = 0) AND {0} AND {1} AND {2} AND {3}";
        }

        public class Quote
        {
            /// <summary>
            /// Non-removed quotes of one opportunity, all columns.
            /// </summary>
            public const string LoadAllQuotesByOppId = "SELECT * FROM Quote WHERE CVopportunityId = @Id and CVisRemoved=0";
        }
    }
}
