using System;

using System.Data.SqlClient;

using PELDEBEX.ServerCluster.Database;

namespace PELDEBEX.ServerCluster.Opportunity
{
    public class OpportunityPropertyOps
    {
        /// <summary>
        /// True when any non-removed opportunity still references this stage or type. An unknown id,
        /// or a property of another kind, yields false.
        /// </summary>
        public static bool IsInUse(Access access, Guid propertyId)
        {
            OpportunityProperty property = EntityDao<OpportunityProperty>.Read(access, propertyId);
            if (property == null)
                return false;

            // Only Stage and Type properties have a usage query; no opportunity uses any other kind.
            string qry;
            if (property.PropertyType == OpportunityPropertyType.Stage)
            {
                qry = Queries.OpportunityProperty.ListAllOpportunitiesWithStage;
            }
            else if (property.PropertyType == OpportunityPropertyType.Type)
            {
                qry = Queries.OpportunityProperty.ListAllOpportunitiesWithType;
            }
            else
            {
                return false;
            }
            Parameters param = new Parameters();
            param.Add("@propertyId", propertyId);

            // The count query returns one scalar, so any value above zero means in use.
            return EntityDao.Load<Int32>(access, qry, param, ConnectionTimeout.DefaultTimeout) > 0;
        }

        /// <summary>
        /// An unknown id yields false rather than an error, so callers cannot tell "missing" from
        /// "not won".
        /// </summary>
        public static bool IsClosedWon(Access access, Guid propertyId)
        {
            OpportunityProperty property = EntityDao<OpportunityProperty>.Read(access, propertyId);
            if (property == null)
                return false;

            return property.IsCompletedWon;
        }

        /// <summary>
        /// As with IsClosedWon, a missing property reads as not lost.
        /// </summary>
        public static bool IsClosedLost(Access access, Guid propertyId)
        {
            OpportunityProperty property = EntityDao<OpportunityProperty>.Read(access, propertyId);
            if (property == null)
                return false;

            return property.IsCompletedLost;
        }
    }
}
