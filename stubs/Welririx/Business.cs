// Stand-in for the Welririx framework (Welririx.Core.Business and its neighbours): defaults,
// conversions, monikers, component creation, component lists and local strings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Welririx.Core;

namespace Welririx.Core.Business
{
    public static class NullDefault
    {
        public const string StringDefault = "";
        public const int IntDefault = 0;
        public const bool BoolDefault = false;
    }

    public static class Converter
    {
        /// <summary>
        /// The number in the value; 0 for null or a value that holds no number.
        /// </summary>
        public static int CastToInt(object p_objValue)
        {
            int l_iValue = 0;
            if (p_objValue is int)
            {
                l_iValue = (int)p_objValue;
            }
            else if (p_objValue != null && !(p_objValue is DBNull))
            {
                long l_lValue;
                if (long.TryParse(Convert.ToString(p_objValue).Trim(), out l_lValue) && l_lValue >= int.MinValue && l_lValue <= int.MaxValue)
                {
                    l_iValue = (int)l_lValue;
                }
            }
            return l_iValue;
        }

        public static string CastToString(object p_objValue)
        {
            return p_objValue == null ? null : Convert.ToString(p_objValue);
        }
    }

    /// <summary>
    /// A moniker is a component's full name: its family before the last dot, its name after.
    /// </summary>
    public static class Moniker
    {
        public static string GetFamilyName(string p_sMoniker)
        {
            int l_iDot = p_sMoniker.LastIndexOf('.');
            return l_iDot < 0 ? NullDefault.StringDefault : p_sMoniker.Substring(0, l_iDot);
        }

        public static string GetCompName(string p_sMoniker)
        {
            return p_sMoniker.Substring(p_sMoniker.LastIndexOf('.') + 1);
        }
    }

    public static class ServerApplication
    {
        private static bool m_bPlugInsLoaded;

        /// <summary>
        /// A new instance of the class whose full name equals the moniker exactly, else null.
        /// </summary>
        public static object NewComponent(string p_sMoniker, object p_objUser)
        {
            Type l_objType = FindType(p_sMoniker);
            return l_objType == null ? null : Activator.CreateInstance(l_objType);
        }

        /// <summary>
        /// A new instance of the class that implements T, else the default of T.
        /// </summary>
        public static T NewComponent<T>(object p_objUser) where T : class
        {
            Type l_objType = AllTypes().FirstOrDefault(p_objType => typeof(T).IsAssignableFrom(p_objType)
                && p_objType.IsClass && !p_objType.IsAbstract && p_objType.GetConstructor(Type.EmptyTypes) != null);
            return l_objType == null ? null : (T)Activator.CreateInstance(l_objType);
        }

        internal static Type FindType(string p_sFullName)
        {
            return AllTypes().FirstOrDefault(p_objType => p_objType.FullName == p_sFullName);
        }

        private static IEnumerable<Type> AllTypes()
        {
            if (!m_bPlugInsLoaded)
            {
                // The server loads the Welririx assemblies that ship beside it.
                m_bPlugInsLoaded = true;
                foreach (string l_sFile in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "Welririx*.dll"))
                {
                    Assembly.LoadFrom(l_sFile);
                }
            }
            foreach (Assembly l_objAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] l_arrTypes;
                try
                {
                    l_arrTypes = l_objAssembly.GetTypes();
                }
                catch (ReflectionTypeLoadException l_objException)
                {
                    l_arrTypes = l_objException.Types.Where(p_objType => p_objType != null).ToArray();
                }
                foreach (Type l_objType in l_arrTypes)
                {
                    yield return l_objType;
                }
            }
        }

        public static class Strings
        {
            public static Result LoadLocalString(ref string p_sText, object p_objOwner, string p_sID)
            {
                return global::Welririx.Core.ServerApplication.Strings.LoadLocalString(ref p_sText, p_objOwner, p_sID);
            }
        }
    }

    /// <summary>
    /// The components of an applet, each under an ID.
    /// </summary>
    public class CompList
    {
        private readonly Dictionary<string, object> m_dicComponents = new Dictionary<string, object>();

        public void Add(object p_objComponent, string p_sID)
        {
            m_dicComponents[p_sID] = p_objComponent;
        }

        public object GetByID(string p_sID)
        {
            object l_objComponent;
            m_dicComponents.TryGetValue(p_sID, out l_objComponent);
            return l_objComponent;
        }
    }
}

namespace Welririx.Core.Business.BusinessData
{
    public enum SaveMode
    {
        None
    }
}

namespace Welririx.Core.ServerApplication
{
    public static class Strings
    {
        /// <summary>
        /// The text of p_sID in the owner class's own resources (its .resx); a missing id fails.
        /// </summary>
        public static Result LoadLocalString(ref string p_sText, object p_objOwner, string p_sID)
        {
            Result l_objResult = Result.Success;
            string l_sText = null;
            try
            {
                Type l_objType = p_objOwner.GetType();
                l_sText = new ResourceManager(l_objType.FullName, l_objType.Assembly).GetString(p_sID);
            }
            catch (MissingManifestResourceException)
            {
            }
            if (l_sText != null)
            {
                p_sText = l_sText;
            }
            else
            {
                l_objResult += new Result(p_objOwner, 1, ResultSeverity.Error, "No local string " + p_sID + " in LoadLocalString().");
            }
            return l_objResult;
        }
    }
}
