/*
 * Holds usage estimation rule groups and lists of the groups under a parent, read from and written
 * to the UsageEstimateRuleGroup table through UsageEstimationData. Each group points to its parent
 * by key, and the shared m_SELECT joins the parent row to get the parent's ID. ReadFrom keeps the
 * four formula keys, and LoadFormulas fills the formula handlers once the query has finished. A
 * single group loads by key or by ID through LoadWhere. The collection loads the children of one
 * parent, or the children of the root through LoadBaseGroupItems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.MeterManagement.Water
{
    #region Rule_group

    public interface IUsageEstimateRuleGroup
    {
        int UsageEstimateRuleGroupKey { get; set; }
        string UsageEstimateRuleGroupID { get; set; }
        string Description { get; set; }
        IUsageEstimateRuleGroup ParentGroup { get; }
        WelririxEventHandler ConditionFormula { get; }
        WelririxEventHandler DefaultEstimateFormula { get; }
        WelririxEventHandler HighConditionFormula { get; }
        WelririxEventHandler HighDefaultEstimateFormula { get; }
        Result LoadByKey();
        Result Load();
        Result Clear();
        Result AddUsageEstimateRuleGroup();
        Result UpdateUsageEstimateRuleGroup();
        Result DeleteEstimateRuleGroup();
    }

    /// <summary>
    /// A group of usage estimation rules with its default formulas. Groups form a tree under the
    /// root group, key 1.
    /// </summary>
    public class UsageEstimateRuleGroup : IUsageEstimateRuleGroup
    {
        #region Private_Const_Declarations

        /// <summary>
        /// A new group with no parent is placed under this key, and LoadBaseGroupItems lists its
        /// children.
        /// </summary>
        internal const int m_ROOTGroupKey = 1;
        /// <summary>
        /// ReadFrom reads these columns by position: 0–2 are the group's fields, 3–4 the parent's
        /// key and ID, and 5–8 the formula keys. The self LEFT JOIN keeps a group whose parent row
        /// is missing.
        /// </summary>
        internal const string m_SELECT = "SELECT g.UsageEstimateRuleGroupKey, g.UsageEstimateRuleGroupID, g.Description, g.ParentGroupKey, p.UsageEstimateRuleGroupID, "
            + "g.ConditionFormulaKey, g.DefaultEstimateFormulaKey, g.HighConditionFormulaKey, g.HighDefaultEstimateFormulaKey "
            + "FROM UsageEstimateRuleGroup g LEFT JOIN UsageEstimateRuleGroup p ON p.UsageEstimateRuleGroupKey = g.ParentGroupKey ";

        #endregion

        /// <summary>
        /// ParentGroup creates this on first use, so ParentGroup never returns null. It holds only
        /// the parent's key and ID.
        /// </summary>
        private UsageEstimateRuleGroup m_objParentGroup;
        /// <summary>
        /// Formula keys from the last ReadFrom, in Formulas order.
        /// </summary>
        private readonly int[] m_arrFormulaKeys = new int[4];

        public int UsageEstimateRuleGroupKey { get; set; }
        public string UsageEstimateRuleGroupID { get; set; } = NullDefault.StringDefault;
        public string Description { get; set; } = NullDefault.StringDefault;
        public WelririxEventHandler ConditionFormula { get; } = new WelririxEventHandler();
        public WelririxEventHandler DefaultEstimateFormula { get; } = new WelririxEventHandler();
        public WelririxEventHandler HighConditionFormula { get; } = new WelririxEventHandler();
        public WelririxEventHandler HighDefaultEstimateFormula { get; } = new WelririxEventHandler();

        public IUsageEstimateRuleGroup ParentGroup
        {
            get { return m_objParentGroup ?? (m_objParentGroup = new UsageEstimateRuleGroup()); }
        }

        #region Public_methods

        public Result LoadByKey()
        {
            // The key is saved first because LoadWhere resets UsageEstimateRuleGroupKey when no
            // row matches. The saved value is the one NotFound reports.
            int l_iKey = UsageEstimateRuleGroupKey;
            Result l_objResult = LoadWhere("LoadByKey", "WHERE g.UsageEstimateRuleGroupKey = @p0", l_iKey);
            // LoadWhere returns success for an empty result, so a missing row shows only through
            // the reset key.
            if (l_objResult.IsSuccess && UsageEstimateRuleGroupKey == NullDefault.IntDefault)
            {
                l_objResult += UsageEstimationData.NotFound(this, "LoadByKey", l_iKey);
            }
            return l_objResult;
        }

        /// <summary>
        /// Loads the group with this ID; none found leaves key 0.
        /// </summary>
        public Result Load()
        {
            // When no row matches, only the key is reset; the ID and the other fields keep their
            // values.
            return LoadWhere("Load", "WHERE g.UsageEstimateRuleGroupID = @p0", UsageEstimateRuleGroupID);
        }

        public Result Clear()
        {
            UsageEstimateRuleGroupKey = NullDefault.IntDefault;
            UsageEstimateRuleGroupID = NullDefault.StringDefault;
            Description = NullDefault.StringDefault;
            // Going through ParentGroup creates the parent object if it did not exist yet.
            ParentGroup.UsageEstimateRuleGroupKey = NullDefault.IntDefault;
            ParentGroup.UsageEstimateRuleGroupID = NullDefault.StringDefault;
            UsageEstimationData.ClearFormulas(Formulas());
            return Result.Success;
        }

        /// <summary>
        /// Stores a new group, under the root when it has no parent, and takes its new key.
        /// </summary>
        public Result AddUsageEstimateRuleGroup()
        {
            int l_iNewKey;
            // The root key is also set on this object, so ParentGroup shows the root after the
            // call even when the insert fails.
            if (ParentGroup.UsageEstimateRuleGroupKey == NullDefault.IntDefault)
            {
                ParentGroup.UsageEstimateRuleGroupKey = m_ROOTGroupKey;
            }
            // Values bind in order: ID to @p0, description to @p1, parent key to @p2, and the
            // formula keys to @p3 through @p6.
            Result l_objResult = UsageEstimationData.Execute(this, "AddUsageEstimateRuleGroup",
                "INSERT INTO UsageEstimateRuleGroup (UsageEstimateRuleGroupID, Description, ParentGroupKey, ConditionFormulaKey, DefaultEstimateFormulaKey, "
                + "HighConditionFormulaKey, HighDefaultEstimateFormulaKey) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                out l_iNewKey, UsageEstimateRuleGroupID, Description, ParentGroup.UsageEstimateRuleGroupKey,
                ConditionFormula.HandlerKey, DefaultEstimateFormula.HandlerKey, HighConditionFormula.HandlerKey, HighDefaultEstimateFormula.HandlerKey);
            if (l_objResult.IsSuccess)
            {
                UsageEstimateRuleGroupKey = l_iNewKey;
            }
            return l_objResult;
        }

        public Result UpdateUsageEstimateRuleGroup()
        {
            // The parent key is not in this statement, so an update never moves a group in the
            // tree. The group key binds last, to @p6.
            return UsageEstimationData.Execute(this, "UpdateUsageEstimateRuleGroup",
                "UPDATE UsageEstimateRuleGroup SET UsageEstimateRuleGroupID = @p0, Description = @p1, ConditionFormulaKey = @p2, DefaultEstimateFormulaKey = @p3, "
                + "HighConditionFormulaKey = @p4, HighDefaultEstimateFormulaKey = @p5 WHERE UsageEstimateRuleGroupKey = @p6",
                UsageEstimateRuleGroupID, Description, ConditionFormula.HandlerKey, DefaultEstimateFormula.HandlerKey,
                HighConditionFormula.HandlerKey, HighDefaultEstimateFormula.HandlerKey, UsageEstimateRuleGroupKey);
        }

        public Result DeleteEstimateRuleGroup()
        {
            // Removes only this group's row, by key.
            return UsageEstimationData.Execute(this, "DeleteEstimateRuleGroup",
                "DELETE FROM UsageEstimateRuleGroup WHERE UsageEstimateRuleGroupKey = @p0", UsageEstimateRuleGroupKey);
        }

        #endregion

        #region Internal_methods

        /// <summary>
        /// Takes a row of m_SELECT; the formulas get their names in LoadFormulas.
        /// </summary>
        internal void ReadFrom(IDataRecord p_objRecord)
        {
            UsageEstimateRuleGroupKey = Converter.CastToInt(p_objRecord[0]);
            UsageEstimateRuleGroupID = Converter.CastToString(p_objRecord[1]);
            Description = Converter.CastToString(p_objRecord[2]);
            // The parent's key and ID come from joined columns 3 and 4, so a group read here knows
            // its parent's ID without another query.
            ParentGroup.UsageEstimateRuleGroupKey = Converter.CastToInt(p_objRecord[3]);
            ParentGroup.UsageEstimateRuleGroupID = Converter.CastToString(p_objRecord[4]);
            // Reads column 5 plus the index: index 0 is ConditionFormulaKey at column 5, and index
            // 3 is HighDefaultEstimateFormulaKey at column 8.
            for (int l_iIndex = 0; l_iIndex < m_arrFormulaKeys.Length; l_iIndex++)
            {
                m_arrFormulaKeys[l_iIndex] = Converter.CastToInt(p_objRecord[5 + l_iIndex]);
            }
        }

        internal Result LoadFormulas()
        {
            // Fills each formula handler from m_arrFormulaKeys, so it must follow ReadFrom.
            return UsageEstimationData.LoadFormulas(Formulas(), m_arrFormulaKeys);
        }

        private WelririxEventHandler[] Formulas()
        {
            // Same order as columns 5 to 8 and m_arrFormulaKeys. LoadFormulas pairs handlers with
            // keys by index.
            return new[] { ConditionFormula, DefaultEstimateFormula, HighConditionFormula, HighDefaultEstimateFormula };
        }

        private Result LoadWhere(string p_sMethod, string p_sWhere, object p_objValue)
        {
            bool l_bFound = false;
            // LIMIT 1 keeps at most one row, so even a duplicated ID yields a single group.
            Result l_objResult = UsageEstimationData.Query(this, p_sMethod, m_SELECT + p_sWhere + " LIMIT 1", p_objRecord =>
            {
                ReadFrom(p_objRecord);
                l_bFound = true;
            }, p_objValue);
            if (l_objResult.IsSuccess)
            {
                // On a match, the formulas load after the query has closed. With no match, the key
                // is reset so callers can test it, and the other fields are left as they were.
                if (l_bFound)
                {
                    l_objResult += LoadFormulas();
                }
                else
                {
                    UsageEstimateRuleGroupKey = NullDefault.IntDefault;
                }
            }
            return l_objResult;
        }

        #endregion
    }

    #endregion

    #region Rule_group_collection

    public interface IUsageEstimateRuleGroupCollection : IEnumerable
    {
        /// <summary>
        /// Key of the parent group whose children Load reads.
        /// </summary>
        int ParentGroup { get; set; }
        int Count { get; }
        Result Load();
        Result LoadBaseGroupItems();
        Result ValidateRuleGroupEstimationID(int p_iGroupKey, string p_sGroupID, ref int p_iCount);
    }

    /// <summary>
    /// The groups under a parent group, in key order.
    /// </summary>
    public class UsageEstimateRuleGroupCollection : IUsageEstimateRuleGroupCollection
    {
        private readonly List<UsageEstimateRuleGroup> m_lstGroups = new List<UsageEstimateRuleGroup>();

        public int ParentGroup { get; set; }

        public int Count
        {
            get { return m_lstGroups.Count; }
        }

        public Result Load()
        {
            // The list is cleared first, so each Load replaces the earlier contents.
            m_lstGroups.Clear();
            Result l_objResult = UsageEstimationData.Query(this, "Load",
                UsageEstimateRuleGroup.m_SELECT + "WHERE g.ParentGroupKey = @p0 ORDER BY g.UsageEstimateRuleGroupKey", p_objRecord =>
                {
                    UsageEstimateRuleGroup l_objGroup = new UsageEstimateRuleGroup();
                    l_objGroup.ReadFrom(p_objRecord);
                    m_lstGroups.Add(l_objGroup);
                }, ParentGroup);
            // Each child's formulas load after the query, and each result is added in turn.
            foreach (UsageEstimateRuleGroup l_objGroup in m_lstGroups)
            {
                l_objResult += l_objGroup.LoadFormulas();
            }
            return l_objResult;
        }

        /// <summary>
        /// Loads the top-level groups, those under the root.
        /// </summary>
        public Result LoadBaseGroupItems()
        {
            // The root key stays in ParentGroup for later Load calls.
            ParentGroup = UsageEstimateRuleGroup.m_ROOTGroupKey;
            return Load();
        }

        /// <summary>
        /// Counts the groups that hold this ID under another key.
        /// </summary>
        public Result ValidateRuleGroupEstimationID(int p_iGroupKey, string p_sGroupID, ref int p_iCount)
        {
            // A group is not counted against itself. If group 3 holds ID X, checking X with key 3
            // gives 0 and with key 4 gives 1. p_iCount changes only when the query succeeds.
            return UsageEstimationData.Count(this, "ValidateRuleGroupEstimationID",
                "SELECT COUNT(*) FROM UsageEstimateRuleGroup WHERE UsageEstimateRuleGroupID = @p0 AND UsageEstimateRuleGroupKey <> @p1",
                ref p_iCount, p_sGroupID, p_iGroupKey);
        }

        public IEnumerator GetEnumerator()
        {
            return m_lstGroups.GetEnumerator();
        }
    }

    #endregion
}
