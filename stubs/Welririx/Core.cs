// Stand-in for the Welririx framework (Welririx.Core): results, events and event handlers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Welririx.Core.Data;

namespace Welririx.Core
{
    #region Results

    public enum ResultSeverity
    {
        Error,
        Severe,
        SevFatal
    }

    /// <summary>
    /// Outcome of an operation: a success holds no message; every message makes it a failure.
    /// </summary>
    public class Result
    {
        private readonly List<string> m_lstMessages = new List<string>();

        public Result()
        {
        }

        public Result(object p_objSource, long p_lCode, ResultSeverity p_enmSeverity, string p_sMessage)
        {
            string l_sSource = p_objSource == null ? "?" : ((p_objSource as Type) ?? p_objSource.GetType()).Name;
            m_lstMessages.Add(p_enmSeverity + " " + p_lCode + " " + l_sSource + ": " + p_sMessage);
        }

        public static Result Success
        {
            get { return new Result(); }
        }

        public bool IsSuccess
        {
            get { return m_lstMessages.Count == 0; }
        }

        public bool IsNotSuccess
        {
            get { return !IsSuccess; }
        }

        public IList<string> Messages
        {
            get { return m_lstMessages.AsReadOnly(); }
        }

        public static Result operator +(Result p_objFirst, Result p_objSecond)
        {
            Result l_objResult = new Result();
            if (p_objFirst != null) l_objResult.m_lstMessages.AddRange(p_objFirst.m_lstMessages);
            if (p_objSecond != null) l_objResult.m_lstMessages.AddRange(p_objSecond.m_lstMessages);
            return l_objResult;
        }
    }

    #endregion

    #region Events

    public interface IWelririxEvent
    {
        string ProductFamilyName { get; set; }
        string BusinessObjectName { get; set; }
        string Name { get; set; }
        int EventKey { get; }
        bool IsLoaded { get; }
        Result Load();
        Result Clear();
    }

    /// <summary>
    /// An event of a business object, found by family name, business object name and event name.
    /// </summary>
    public class WelririxEvent : IWelririxEvent
    {
        public string ProductFamilyName { get; set; }
        public string BusinessObjectName { get; set; }
        public string Name { get; set; }
        public int EventKey { get; private set; }
        public bool IsLoaded { get; private set; }

        public Result Load()
        {
            Result l_objResult = Result.Success;
            IsLoaded = false;
            EventKey = 0;
            try
            {
                using (IDbConnection l_objConnection = ApplicationDatabase.Open())
                using (IDbCommand l_objCommand = ApplicationDatabase.NewCommand(l_objConnection,
                    "SELECT EventKey FROM WelririxEvent WHERE ProductFamilyName = @p0 AND BusinessObjectName = @p1 AND Name = @p2",
                    ProductFamilyName, BusinessObjectName, Name))
                {
                    object l_objKey = l_objCommand.ExecuteScalar();
                    if (l_objKey != null && l_objKey != DBNull.Value)
                    {
                        EventKey = Convert.ToInt32(l_objKey);
                        IsLoaded = true;
                    }
                }
            }
            catch (Exception l_objException)
            {
                l_objResult += new Result(this, 1, ResultSeverity.Error, "Unable to load event in Load(): " + l_objException.Message);
            }
            return l_objResult;
        }

        public Result Clear()
        {
            ProductFamilyName = null;
            BusinessObjectName = null;
            Name = null;
            EventKey = 0;
            IsLoaded = false;
            return Result.Success;
        }
    }

    /// <summary>
    /// A handler of an event: a formula that a business object runs when the event is raised.
    /// </summary>
    public class WelririxEventHandler
    {
        public int HandlerKey { get; set; }
        public string HandlerDisplayName { get; set; } = "";

        /// <summary>
        /// Loads the first handler meeting every filter; none found leaves the handler as it was.
        /// </summary>
        public Result Load(DBOperativeCollection p_objFilters)
        {
            WelririxEventHandlerCollection l_objHandlers = new WelririxEventHandlerCollection();
            Result l_objResult = l_objHandlers.Load(p_objFilters);
            if (l_objResult.IsSuccess && l_objHandlers.Count > 0)
            {
                HandlerKey = l_objHandlers[0].HandlerKey;
                HandlerDisplayName = l_objHandlers[0].HandlerDisplayName;
            }
            return l_objResult;
        }
    }

    /// <summary>
    /// The handlers meeting a set of filters, in key order: the formula picker's list.
    /// </summary>
    public class WelririxEventHandlerCollection : IEnumerable
    {
        private readonly List<WelririxEventHandler> m_lstHandlers = new List<WelririxEventHandler>();

        public int Count
        {
            get { return m_lstHandlers.Count; }
        }

        public WelririxEventHandler this[int p_iIndex]
        {
            get { return m_lstHandlers[p_iIndex]; }
        }

        public Result Load(DBOperativeCollection p_objFilters)
        {
            Result l_objResult = Result.Success;
            m_lstHandlers.Clear();
            try
            {
                List<object> l_lstValues = new List<object>();
                string l_sWhere = p_objFilters.ToWhereClause(l_lstValues);
                using (IDbConnection l_objConnection = ApplicationDatabase.Open())
                using (IDbCommand l_objCommand = ApplicationDatabase.NewCommand(l_objConnection,
                    "SELECT HandlerKey, HandlerDisplayName FROM EventHandler" + l_sWhere + " ORDER BY HandlerKey",
                    l_lstValues.ToArray()))
                using (IDataReader l_objReader = l_objCommand.ExecuteReader())
                {
                    while (l_objReader.Read())
                    {
                        m_lstHandlers.Add(new WelririxEventHandler
                        {
                            HandlerKey = Convert.ToInt32(l_objReader[0]),
                            HandlerDisplayName = Convert.ToString(l_objReader[1])
                        });
                    }
                }
            }
            catch (Exception l_objException)
            {
                l_objResult += new Result(this, 1, ResultSeverity.Error, "Unable to load event handlers in Load(): " + l_objException.Message);
            }
            return l_objResult;
        }

        public IEnumerator GetEnumerator()
        {
            return m_lstHandlers.GetEnumerator();
        }
    }

    #endregion
}
