/*
 * Holds usage estimation rules and lists of them, and reads and writes the UsageEstimateRule table
 * through UsageEstimationData. ReadFrom takes a row of the shared m_SELECT and keeps the four
 * formula keys in m_arrFormulaKeys. LoadFormulas must run after the query has finished to fill the
 * four formula handlers from those keys. Saving goes the other way: Values lists the fields in the
 * order of the @p parameters and writes each formula as its handler key. The collection loads a
 * group's rules in calculation order and then loads each rule's formulas, or copies another list
 * rule by rule.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.MeterManagement.Water
{
    #region Rule

    /// <summary>
    /// The rule as other code uses it. The four formula properties are get-only, so a caller
    /// changes a formula by setting fields on the handler itself.
    /// </summary>
    public interface IUsageEstimateRule
    {
        int UsageEstimateRuleKey { get; set; }
        string UsageEstimateRuleID { get; set; }
        int CalculationOrder { get; set; }
        string Description { get; set; }
        bool IsException { get; set; }
        string ExceptionDescription { get; set; }
        IUsageEstimateRuleGroup UsageEstimateRuleGroup { get; }
        WelririxEventHandler ConditionFormula { get; }
        WelririxEventHandler UsageEstimateFormula { get; }
        WelririxEventHandler HighConditionFormula { get; }
        WelririxEventHandler HighUsageEstimateFormula { get; }
        Result LoadByKey();
        Result Clear();
        Result AddUsageEstimateRule();
        Result UpdateUsageEstimateRule();
        Result DeleteUsageEstimateRule();
    }

    /// <summary>
    /// A usage estimation rule of a group, run in the group's calculation order.
    /// </summary>
    public class UsageEstimateRule : IUsageEstimateRule
    {
        #region Private_Const_Declarations

        /// <summary>
        /// ReadFrom reads these columns by position: 0–5 are the rule's own fields, 6–7 the group
        /// key and ID, and 8–11 the formula keys. Adding or moving a column shifts every index
        /// after it. The LEFT JOIN keeps a rule whose group row is missing. Callers append their
        /// own WHERE clause after the trailing space.
        /// </summary>
        internal const string m_SELECT = "SELECT r.UsageEstimateRuleKey, r.UsageEstimateRuleID, r.CalculationOrder, r.Description, r.IsException, r.ExceptionDescription, "
            + "r.UsageEstimateRuleGroupKey, g.UsageEstimateRuleGroupID, r.ConditionFormulaKey, r.UsageEstimateFormulaKey, r.HighConditionFormulaKey, r.HighUsageEstimateFormulaKey "
            + "FROM UsageEstimateRule r LEFT JOIN UsageEstimateRuleGroup g ON g.UsageEstimateRuleGroupKey = r.UsageEstimateRuleGroupKey ";

        #endregion

        /// <summary>
        /// Formula keys from the last ReadFrom, in the order Condition, UsageEstimate,
        /// HighCondition, HighUsageEstimate. This is the same order Formulas returns, and
        /// LoadFormulas pairs the two by index.
        /// </summary>
        private readonly int[] m_arrFormulaKeys = new int[4];

        public int UsageEstimateRuleKey { get; set; }
        public string UsageEstimateRuleID { get; set; } = NullDefault.StringDefault;
        public int CalculationOrder { get; set; }
        public string Description { get; set; } = NullDefault.StringDefault;
        public bool IsException { get; set; }
        public string ExceptionDescription { get; set; } = NullDefault.StringDefault;
        /// <summary>
        /// ReadFrom and CopyOf fill only the group's key and ID. Its description and formulas are
        /// not loaded here.
        /// </summary>
        public IUsageEstimateRuleGroup UsageEstimateRuleGroup { get; } = new UsageEstimateRuleGroup();
        /// <summary>
        /// Each formula is a handler whose HandlerKey is what gets stored. Its display name comes
        /// from LoadFormulas or CopyFormula.
        /// </summary>
        public WelririxEventHandler ConditionFormula { get; } = new WelririxEventHandler();
        public WelririxEventHandler UsageEstimateFormula { get; } = new WelririxEventHandler();
        public WelririxEventHandler HighConditionFormula { get; } = new WelririxEventHandler();
        public WelririxEventHandler HighUsageEstimateFormula { get; } = new WelririxEventHandler();

        #region Public_methods

        public Result LoadByKey()
        {
            bool l_bFound = false;
            // Reads the row whose key is UsageEstimateRuleKey into this object. The callback sets
            // l_bFound, so an empty result can be told apart from a failed query.
            Result l_objResult = UsageEstimationData.Query(this, "LoadByKey", m_SELECT + "WHERE r.UsageEstimateRuleKey = @p0", p_objRecord =>
            {
                ReadFrom(p_objRecord);
                l_bFound = true;
            }, UsageEstimateRuleKey);
            if (l_objResult.IsSuccess)
            {
                // Formulas load as a separate step after Query returns. When no row matched, the
                // fields keep their old values and a NOTFOUNDRecord error is added naming the key
                // that was asked for.
                l_objResult += l_bFound ? LoadFormulas() : UsageEstimationData.NotFound(this, "LoadByKey", UsageEstimateRuleKey);
            }
            return l_objResult;
        }

        public Result Clear()
        {
            // Resets the rule's own fields, then the group's key and ID through its Clear, then
            // all four formulas through ClearFormulas. The result returned is the group's Clear
            // result.
            UsageEstimateRuleKey = NullDefault.IntDefault;
            UsageEstimateRuleID = NullDefault.StringDefault;
            CalculationOrder = NullDefault.IntDefault;
            Description = NullDefault.StringDefault;
            IsException = NullDefault.BoolDefault;
            ExceptionDescription = NullDefault.StringDefault;
            Result l_objResult = UsageEstimateRuleGroup.Clear();
            UsageEstimationData.ClearFormulas(Formulas());
            return l_objResult;
        }

        /// <summary>
        /// Stores a new rule and takes its new key.
        /// </summary>
        public Result AddUsageEstimateRule()
        {
            int l_iNewKey;
            // The insert binds @p0 to @p9 from Values(false). The new key is taken only on
            // success, so a failed insert leaves UsageEstimateRuleKey as it was.
            Result l_objResult = UsageEstimationData.Execute(this, "AddUsageEstimateRule",
                "INSERT INTO UsageEstimateRule (UsageEstimateRuleID, UsageEstimateRuleGroupKey, CalculationOrder, Description, IsException, ExceptionDescription, "
                + "ConditionFormulaKey, UsageEstimateFormulaKey, HighConditionFormulaKey, HighUsageEstimateFormulaKey) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                out l_iNewKey, Values(false));
            if (l_objResult.IsSuccess)
            {
                UsageEstimateRuleKey = l_iNewKey;
            }
            return l_objResult;
        }

        public Result UpdateUsageEstimateRule()
        {
            // Values(true) appends the rule key last so that it binds to @p10 in the WHERE clause.
            // The other ten values keep the same positions as in the insert.
            return UsageEstimationData.Execute(this, "UpdateUsageEstimateRule",
                "UPDATE UsageEstimateRule SET UsageEstimateRuleID = @p0, UsageEstimateRuleGroupKey = @p1, CalculationOrder = @p2, Description = @p3, IsException = @p4, "
                + "ExceptionDescription = @p5, ConditionFormulaKey = @p6, UsageEstimateFormulaKey = @p7, HighConditionFormulaKey = @p8, HighUsageEstimateFormulaKey = @p9 "
                + "WHERE UsageEstimateRuleKey = @p10", Values(true));
        }

        public Result DeleteUsageEstimateRule()
        {
            // Deletes the row by key only. The fields of this object are left as they are.
            return UsageEstimationData.Execute(this, "DeleteUsageEstimateRule",
                "DELETE FROM UsageEstimateRule WHERE UsageEstimateRuleKey = @p0", UsageEstimateRuleKey);
        }

        #endregion

        #region Internal_methods

        /// <summary>
        /// Takes a row of m_SELECT; the formulas get their names in LoadFormulas.
        /// </summary>
        internal void ReadFrom(IDataRecord p_objRecord)
        {
            UsageEstimateRuleKey = Converter.CastToInt(p_objRecord[0]);
            UsageEstimateRuleID = Converter.CastToString(p_objRecord[1]);
            CalculationOrder = Converter.CastToInt(p_objRecord[2]);
            Description = Converter.CastToString(p_objRecord[3]);
            // IsException is stored as an integer: any stored value other than the int default
            // reads as true, and Values writes it back as 1 or 0.
            IsException = Converter.CastToInt(p_objRecord[4]) != NullDefault.IntDefault;
            ExceptionDescription = Converter.CastToString(p_objRecord[5]);
            UsageEstimateRuleGroup.UsageEstimateRuleGroupKey = Converter.CastToInt(p_objRecord[6]);
            UsageEstimateRuleGroup.UsageEstimateRuleGroupID = Converter.CastToString(p_objRecord[7]);
            // Columns 8 to 11 go into m_arrFormulaKeys by offset. For example, index 2 reads
            // column 10, HighConditionFormulaKey.
            for (int l_iIndex = 0; l_iIndex < m_arrFormulaKeys.Length; l_iIndex++)
            {
                m_arrFormulaKeys[l_iIndex] = Converter.CastToInt(p_objRecord[8 + l_iIndex]);
            }
        }

        internal Result LoadFormulas()
        {
            // Each handler takes its key from m_arrFormulaKeys and, when that key is set, loads
            // its display name. This must follow ReadFrom, since until then the array holds the
            // keys of an earlier read or its initial values.
            return UsageEstimationData.LoadFormulas(Formulas(), m_arrFormulaKeys);
        }

        /// <summary>
        /// A copy of the rule, with its key only when p_bCopyKey is true.
        /// </summary>
        internal static UsageEstimateRule CopyOf(IUsageEstimateRule p_objRule, bool p_bCopyKey)
        {
            // The copy is a new object with its own group and handler objects. Only the group's
            // key and ID and each formula's key and display name are carried over, so changing the
            // copy leaves p_objRule as it is.
            UsageEstimateRule l_objCopy = new UsageEstimateRule();
            l_objCopy.UsageEstimateRuleKey = p_bCopyKey ? p_objRule.UsageEstimateRuleKey : NullDefault.IntDefault;
            l_objCopy.UsageEstimateRuleID = p_objRule.UsageEstimateRuleID;
            l_objCopy.CalculationOrder = p_objRule.CalculationOrder;
            l_objCopy.Description = p_objRule.Description;
            l_objCopy.IsException = p_objRule.IsException;
            l_objCopy.ExceptionDescription = p_objRule.ExceptionDescription;
            l_objCopy.UsageEstimateRuleGroup.UsageEstimateRuleGroupKey = p_objRule.UsageEstimateRuleGroup.UsageEstimateRuleGroupKey;
            l_objCopy.UsageEstimateRuleGroup.UsageEstimateRuleGroupID = p_objRule.UsageEstimateRuleGroup.UsageEstimateRuleGroupID;
            UsageEstimationData.CopyFormula(l_objCopy.ConditionFormula, p_objRule.ConditionFormula);
            UsageEstimationData.CopyFormula(l_objCopy.UsageEstimateFormula, p_objRule.UsageEstimateFormula);
            UsageEstimationData.CopyFormula(l_objCopy.HighConditionFormula, p_objRule.HighConditionFormula);
            UsageEstimationData.CopyFormula(l_objCopy.HighUsageEstimateFormula, p_objRule.HighUsageEstimateFormula);
            return l_objCopy;
        }

        private WelririxEventHandler[] Formulas()
        {
            // This order must match formula columns 8 to 11 and m_arrFormulaKeys. LoadFormulas and
            // ClearFormulas pair handlers with keys by index.
            return new[] { ConditionFormula, UsageEstimateFormula, HighConditionFormula, HighUsageEstimateFormula };
        }

        /// <summary>
        /// The stored values in column order, the key last when p_bWithKey is true.
        /// </summary>
        private object[] Values(bool p_bWithKey)
        {
            // The order of this list is the order of @p0 to @p9 in both the insert and the update.
            // Moving an item would bind its value to the wrong column.
            List<object> l_lstValues = new List<object>
            {
                UsageEstimateRuleID, UsageEstimateRuleGroup.UsageEstimateRuleGroupKey, CalculationOrder, Description, IsException ? 1 : 0, ExceptionDescription,
                ConditionFormula.HandlerKey, UsageEstimateFormula.HandlerKey, HighConditionFormula.HandlerKey, HighUsageEstimateFormula.HandlerKey
            };
            if (p_bWithKey)
            {
                l_lstValues.Add(UsageEstimateRuleKey);
            }
            return l_lstValues.ToArray();
        }

        #endregion
    }

    #endregion

    #region Rule_collection

    public interface IUsageEstimateRuleCollection : IEnumerable
    {
        int UsageEstimateRuleGroup { get; set; }
        int Count { get; }
        Result Load();
        Result LoadChildRule(int p_iGroupKey);
        Result NextCalculationOrders(int p_iGroupKey, int p_iCalculationOrder);
        Result CopyFrom(IUsageEstimateRuleCollection p_objRules);
        Result CopyFrom(IUsageEstimateRuleCollection p_objRules, bool p_bCopyKeys);
        Result ValidateUniqueEstimateRule(string p_sRuleID, int p_iRuleKey, ref int p_iCount);
        Result CountEstimateRuleCalcOrder(int p_iGroupKey, int p_iCalculationOrder, ref int p_iCount);
    }

    /// <summary>
    /// The rules of a group, in calculation order.
    /// </summary>
    public class UsageEstimateRuleCollection : IUsageEstimateRuleCollection
    {
        /// <summary>
        /// LoadWhere and CopyFrom each clear this list first, so it never mixes two loads.
        /// </summary>
        private readonly List<UsageEstimateRule> m_lstRules = new List<UsageEstimateRule>();

        /// <summary>
        /// The key of the group whose rules Load reads.
        /// </summary>
        public int UsageEstimateRuleGroup { get; set; }

        public int Count
        {
            get { return m_lstRules.Count; }
        }

        public Result Load()
        {
            // Reads the rules of the group whose key is in UsageEstimateRuleGroup, which must be
            // set beforehand.
            return LoadWhere("Load", "WHERE r.UsageEstimateRuleGroupKey = @p0", UsageEstimateRuleGroup, 0);
        }

        public Result LoadChildRule(int p_iGroupKey)
        {
            // The key is stored on the collection before loading, so it stays set for later Load
            // calls.
            UsageEstimateRuleGroup = p_iGroupKey;
            return Load();
        }

        /// <summary>
        /// Loads the group's rules that come after the calculation order.
        /// </summary>
        public Result NextCalculationOrders(int p_iGroupKey, int p_iCalculationOrder)
        {
            // The comparison is strict: with orders 1, 2, 3 and 4 and p_iCalculationOrder 2, only
            // the rules at 3 and 4 are loaded.
            return LoadWhere("NextCalculationOrders", "WHERE r.UsageEstimateRuleGroupKey = @p0 AND r.CalculationOrder > @p1", p_iGroupKey, p_iCalculationOrder);
        }

        public Result CopyFrom(IUsageEstimateRuleCollection p_objRules)
        {
            // Keys are copied by default.
            return CopyFrom(p_objRules, true);
        }

        /// <summary>
        /// Copies each rule of p_objRules, with its key only when p_bCopyKeys is true.
        /// </summary>
        public Result CopyFrom(IUsageEstimateRuleCollection p_objRules, bool p_bCopyKeys)
        {
            Result l_objResult = Result.Success;
            // The list is cleared before the null check, so a null source leaves an empty list
            // along with the NULLComponent error.
            m_lstRules.Clear();
            if (p_objRules != null)
            {
                foreach (IUsageEstimateRule l_objRule in p_objRules)
                {
                    // Each rule goes through CopyOf, so later changes to the copies do not reach
                    // the source rules.
                    m_lstRules.Add(Water.UsageEstimateRule.CopyOf(l_objRule, p_bCopyKeys));
                }
            }
            else
            {
                l_objResult += new Result(this, UsageEstimationData.ResultCodes.NULLComponent, ResultSeverity.Error, "Null rule collection in CopyFrom().");
            }
            return l_objResult;
        }

        /// <summary>
        /// Counts the rules that hold this ID under another key.
        /// </summary>
        public Result ValidateUniqueEstimateRule(string p_sRuleID, int p_iRuleKey, ref int p_iCount)
        {
            // The key is excluded so that a rule is not counted against itself. If rule 5 holds ID
            // A, checking A with key 5 gives 0 and with key 7 gives 1.
            return UsageEstimationData.Count(this, "ValidateUniqueEstimateRule",
                "SELECT COUNT(*) FROM UsageEstimateRule WHERE UsageEstimateRuleID = @p0 AND UsageEstimateRuleKey <> @p1", ref p_iCount, p_sRuleID, p_iRuleKey);
        }

        /// <summary>
        /// Counts the group's rules: a new rule takes the order after them.
        /// </summary>
        public Result CountEstimateRuleCalcOrder(int p_iGroupKey, int p_iCalculationOrder, ref int p_iCount)
        {
            // As with every Count call here, p_iCount is written only when the query succeeds; on
            // failure the caller's value stays.
            return UsageEstimationData.Count(this, "CountEstimateRuleCalcOrder",
                "SELECT COUNT(*) FROM UsageEstimateRule WHERE UsageEstimateRuleGroupKey = @p0", ref p_iCount, p_iGroupKey);
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates the list's own rule objects rather than copies, so changes made through
            // them affect the collection.
            return m_lstRules.GetEnumerator();
        }

        private Result LoadWhere(string p_sMethod, string p_sWhere, int p_iGroupKey, int p_iCalculationOrder)
        {
            m_lstRules.Clear();
            // Both values are bound as @p0 and @p1. Rows are sorted by calculation order, with
            // ties broken by key, so the list order is fixed.
            Result l_objResult = UsageEstimationData.Query(this, p_sMethod,
                Water.UsageEstimateRule.m_SELECT + p_sWhere + " ORDER BY r.CalculationOrder, r.UsageEstimateRuleKey", p_objRecord =>
                {
                    UsageEstimateRule l_objRule = new UsageEstimateRule();
                    l_objRule.ReadFrom(p_objRecord);
                    m_lstRules.Add(l_objRule);
                }, p_iGroupKey, p_iCalculationOrder);
            // Formulas are loaded only after Query has closed its reader and connection, one rule
            // at a time. Each result is added, and a failed formula does not stop the loop.
            foreach (UsageEstimateRule l_objRule in m_lstRules)
            {
                l_objResult += l_objRule.LoadFormulas();
            }
            return l_objResult;
        }
    }

    #endregion
}
