/*
 * Holds usage estimation setups and reads and writes the UsageEstimationSetup table through
 * UsageEstimationData. A setup refers to four rule groups by key. m_SELECT joins each group to get
 * its ID, and only those keys and IDs are kept, not the groups' formulas. Groups returns the four
 * in a fixed order that ReadFrom, Values and CopyFrom all rely on to pair groups with columns. The
 * collection loads every setup row and can count the setups that name a given group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.MeterManagement.Water
{
    #region Setup

    public interface IUsageEstimationSetup
    {
        int UsageEstimationSetupKey { get; set; }
        int MaximumConsecutiveEstimations { get; set; }
        IUsageEstimateRuleGroup DefaultCycleRouteRuleGroup { get; }
        IUsageEstimateRuleGroup DefaultSingleCycleRuleGroup { get; }
        IUsageEstimateRuleGroup DefaultSingleNonCycleRuleGroup { get; }
        IUsageEstimateRuleGroup DefaultExchangeRemoveRuleGroup { get; }
        Result LoadByKey();
        Result AddUsageEstimationSetup();
        Result UpdateUsageEstimationSetup();
        Result CopyFrom(IUsageEstimationSetup p_objSetup);
    }

    /// <summary>
    /// The usage estimation setup: the default rule group of each kind of read, and how many
    /// estimations may follow one another.
    /// </summary>
    public class UsageEstimationSetup : IUsageEstimationSetup
    {
        #region Private_Const_Declarations

        /// <summary>
        /// ReadFrom reads these columns by position: 0 is the key, 1 the maximum, then key and ID
        /// pairs at 2–3, 4–5, 6–7 and 8–9 for the four groups in Groups order. Each LEFT JOIN keeps
        /// the setup row when a group key has no matching group.
        /// </summary>
        internal const string m_SELECT = "SELECT s.UsageEstimationSetupKey, s.MaximumConsecutiveEstimations, "
            + "s.DefaultCycleRouteRuleGroupKey, g1.UsageEstimateRuleGroupID, s.DefaultSingleCycleRuleGroupKey, g2.UsageEstimateRuleGroupID, "
            + "s.DefaultSingleNonCycleRuleGroupKey, g3.UsageEstimateRuleGroupID, s.DefaultExchangeRemoveRuleGroupKey, g4.UsageEstimateRuleGroupID "
            + "FROM UsageEstimationSetup s "
            + "LEFT JOIN UsageEstimateRuleGroup g1 ON g1.UsageEstimateRuleGroupKey = s.DefaultCycleRouteRuleGroupKey "
            + "LEFT JOIN UsageEstimateRuleGroup g2 ON g2.UsageEstimateRuleGroupKey = s.DefaultSingleCycleRuleGroupKey "
            + "LEFT JOIN UsageEstimateRuleGroup g3 ON g3.UsageEstimateRuleGroupKey = s.DefaultSingleNonCycleRuleGroupKey "
            + "LEFT JOIN UsageEstimateRuleGroup g4 ON g4.UsageEstimateRuleGroupKey = s.DefaultExchangeRemoveRuleGroupKey ";

        #endregion

        public int UsageEstimationSetupKey { get; set; }
        public int MaximumConsecutiveEstimations { get; set; }
        /// <summary>
        /// Each default group is its own object holding only the key and ID read from the setup
        /// row.
        /// </summary>
        public IUsageEstimateRuleGroup DefaultCycleRouteRuleGroup { get; } = new UsageEstimateRuleGroup();
        public IUsageEstimateRuleGroup DefaultSingleCycleRuleGroup { get; } = new UsageEstimateRuleGroup();
        public IUsageEstimateRuleGroup DefaultSingleNonCycleRuleGroup { get; } = new UsageEstimateRuleGroup();
        public IUsageEstimateRuleGroup DefaultExchangeRemoveRuleGroup { get; } = new UsageEstimateRuleGroup();

        #region Public_methods

        /// <summary>
        /// Loads the setup by its key, with its groups' keys and IDs.
        /// </summary>
        public Result LoadByKey()
        {
            bool l_bFound = false;
            Result l_objResult = UsageEstimationData.Query(this, "LoadByKey", m_SELECT + "WHERE s.UsageEstimationSetupKey = @p0", p_objRecord =>
            {
                ReadFrom(p_objRecord);
                l_bFound = true;
            }, UsageEstimationSetupKey);
            // An empty result leaves the fields unchanged and adds NOTFOUNDRecord for the key that
            // was asked for.
            if (l_objResult.IsSuccess && !l_bFound)
            {
                l_objResult += UsageEstimationData.NotFound(this, "LoadByKey", UsageEstimationSetupKey);
            }
            return l_objResult;
        }

        /// <summary>
        /// Stores a new setup and takes its new key.
        /// </summary>
        public Result AddUsageEstimationSetup()
        {
            int l_iNewKey;
            // Values(false) binds the maximum to @p0 and the four group keys to @p1 through @p4,
            // with unset groups passed as null.
            Result l_objResult = UsageEstimationData.Execute(this, "AddUsageEstimationSetup",
                "INSERT INTO UsageEstimationSetup (MaximumConsecutiveEstimations, DefaultCycleRouteRuleGroupKey, DefaultSingleCycleRuleGroupKey, "
                + "DefaultSingleNonCycleRuleGroupKey, DefaultExchangeRemoveRuleGroupKey) VALUES (@p0, @p1, @p2, @p3, @p4)",
                out l_iNewKey, Values(false));
            if (l_objResult.IsSuccess)
            {
                UsageEstimationSetupKey = l_iNewKey;
            }
            return l_objResult;
        }

        public Result UpdateUsageEstimationSetup()
        {
            // Values(true) puts the setup key last, so it binds to @p5 in the WHERE clause.
            return UsageEstimationData.Execute(this, "UpdateUsageEstimationSetup",
                "UPDATE UsageEstimationSetup SET MaximumConsecutiveEstimations = @p0, DefaultCycleRouteRuleGroupKey = @p1, DefaultSingleCycleRuleGroupKey = @p2, "
                + "DefaultSingleNonCycleRuleGroupKey = @p3, DefaultExchangeRemoveRuleGroupKey = @p4 WHERE UsageEstimationSetupKey = @p5", Values(true));
        }

        public Result CopyFrom(IUsageEstimationSetup p_objSetup)
        {
            Result l_objResult = Result.Success;
            if (p_objSetup != null)
            {
                // The key is copied too, so an update from this object writes to the same stored
                // row as the source.
                UsageEstimationSetupKey = p_objSetup.UsageEstimationSetupKey;
                MaximumConsecutiveEstimations = p_objSetup.MaximumConsecutiveEstimations;
                IUsageEstimateRuleGroup[] l_arrGroups = Groups();
                // The source's groups come from its private Groups method, which needs p_objSetup
                // to be a UsageEstimationSetup. Pairing by index keeps each group in its own slot.
                IUsageEstimateRuleGroup[] l_arrSourceGroups = ((UsageEstimationSetup)p_objSetup).Groups();
                for (int l_iIndex = 0; l_iIndex < l_arrGroups.Length; l_iIndex++)
                {
                    // Only the key and ID move; this setup keeps its own group objects.
                    l_arrGroups[l_iIndex].UsageEstimateRuleGroupKey = l_arrSourceGroups[l_iIndex].UsageEstimateRuleGroupKey;
                    l_arrGroups[l_iIndex].UsageEstimateRuleGroupID = l_arrSourceGroups[l_iIndex].UsageEstimateRuleGroupID;
                }
            }
            else
            {
                l_objResult += new Result(this, UsageEstimationData.ResultCodes.NULLComponent, ResultSeverity.Error, "Null component Usage Estimation Setup in CopyFrom().");
            }
            return l_objResult;
        }

        #endregion

        #region Internal_methods

        internal void ReadFrom(IDataRecord p_objRecord)
        {
            UsageEstimationSetupKey = Converter.CastToInt(p_objRecord[0]);
            MaximumConsecutiveEstimations = Converter.CastToInt(p_objRecord[1]);
            IUsageEstimateRuleGroup[] l_arrGroups = Groups();
            for (int l_iIndex = 0; l_iIndex < l_arrGroups.Length; l_iIndex++)
            {
                // Pairs start at column 2: index 0 reads columns 2 and 3, and index 3 reads
                // columns 8 and 9 for DefaultExchangeRemoveRuleGroup.
                l_arrGroups[l_iIndex].UsageEstimateRuleGroupKey = Converter.CastToInt(p_objRecord[2 + 2 * l_iIndex]);
                l_arrGroups[l_iIndex].UsageEstimateRuleGroupID = Converter.CastToString(p_objRecord[3 + 2 * l_iIndex]);
            }
        }

        private IUsageEstimateRuleGroup[] Groups()
        {
            // This order matches the group columns of m_SELECT and @p1 through @p4 in the insert
            // and update.
            return new[] { DefaultCycleRouteRuleGroup, DefaultSingleCycleRuleGroup, DefaultSingleNonCycleRuleGroup, DefaultExchangeRemoveRuleGroup };
        }

        /// <summary>
        /// The stored values in column order, the key last when p_bWithKey is true.
        /// </summary>
        private object[] Values(bool p_bWithKey)
        {
            // The maximum goes first, then the four group keys through KeyOrNull, so an unset
            // group is passed as null.
            List<object> l_lstValues = new List<object> { MaximumConsecutiveEstimations };
            foreach (IUsageEstimateRuleGroup l_objGroup in Groups())
            {
                l_lstValues.Add(UsageEstimationData.KeyOrNull(l_objGroup.UsageEstimateRuleGroupKey));
            }
            if (p_bWithKey)
            {
                l_lstValues.Add(UsageEstimationSetupKey);
            }
            return l_lstValues.ToArray();
        }

        #endregion
    }

    #endregion

    #region Setup_collection

    public interface IUsageEstimationSetupCollection
    {
        int Count { get; }
        IUsageEstimationSetup this[int p_iIndex] { get; }
        Result Load();
        Result CheckForGroupInSetup(int p_iGroupKey, ref int p_iCount);
    }

    /// <summary>
    /// All stored setups, in key order.
    /// </summary>
    public class UsageEstimationSetupCollection : IUsageEstimationSetupCollection
    {
        private readonly List<UsageEstimationSetup> m_lstSetups = new List<UsageEstimationSetup>();

        public int Count
        {
            get { return m_lstSetups.Count; }
        }

        /// <summary>
        /// Valid indexes run from 0 to Count - 1. Any other index throws
        /// ArgumentOutOfRangeException from the list.
        /// </summary>
        public IUsageEstimationSetup this[int p_iIndex]
        {
            get { return m_lstSetups[p_iIndex]; }
        }

        public Result Load()
        {
            // The list is cleared first. With no WHERE clause, every setup row is read in key
            // order and no values are bound.
            m_lstSetups.Clear();
            return UsageEstimationData.Query(this, "Load", UsageEstimationSetup.m_SELECT + "ORDER BY s.UsageEstimationSetupKey", p_objRecord =>
            {
                UsageEstimationSetup l_objSetup = new UsageEstimationSetup();
                l_objSetup.ReadFrom(p_objRecord);
                m_lstSetups.Add(l_objSetup);
            });
        }

        /// <summary>
        /// Counts the setups that name the group as any of their four default groups.
        /// </summary>
        public Result CheckForGroupInSetup(int p_iGroupKey, ref int p_iCount)
        {
            // The single value binds to @p0, which all four conditions reuse. COUNT(*) counts
            // rows, so a setup that names the group in two slots counts once. p_iCount changes
            // only on success.
            return UsageEstimationData.Count(this, "CheckForGroupInSetup",
                "SELECT COUNT(*) FROM UsageEstimationSetup WHERE DefaultCycleRouteRuleGroupKey = @p0 OR DefaultSingleCycleRuleGroupKey = @p0 "
                + "OR DefaultSingleNonCycleRuleGroupKey = @p0 OR DefaultExchangeRemoveRuleGroupKey = @p0", ref p_iCount, p_iGroupKey);
        }
    }

    #endregion
}
