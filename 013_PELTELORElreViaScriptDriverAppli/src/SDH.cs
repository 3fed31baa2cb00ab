/*
 * Gathers static helpers for the script driver: lazily obtained system components, typed read and
 * write access to project objects through the object manager, script objects for module instances,
 * and text list lookup in the current UI language. The three component properties create their
 * instance on first use and cache it in a static field. Reading goes through GetObjectToRead;
 * writing goes through GetObjectToModify followed by Commit on the meta object. Text lookup finds
 * a text list by name, checks for the row id, then picks the language column from the UI culture,
 * falling back to the language without its region and then to the neutral column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TextList;
using System.Collections;
using PELTELOR.ElreVia.Utilities;
using Fun = PELTELOR.ElreVia.Utilities.Fun;

namespace PELTELOR.ElreVia.ScriptDriverApplicationComposer
{
    internal static class SDH
    {

        #region GUIDs
        /// <summary>
        /// Component type ids passed to ComponentManager; PROJECT_DRIVER and COMPOSER_HELPER select
        /// the instances created for ProjectDriver and CH.
        /// </summary>
        public static readonly Guid PROJECT_DRIVER = new Guid("{95F453E2-5021-47f5-9D35-2DABA2439B66}");
        public static readonly Guid COMPOSER_HELPER = new Guid("{301A10D0-0ED5-405C-B7B7-7640B4C0BCD0}");
        public static readonly Guid APPLICATION_COMPOSER_AUTHORING = new Guid("{E107A733-170C-42E3-8126-2DBFED09AA2F}");
        public static readonly Guid GUID_READ_MODULE_DECLS = new Guid("{32B0EB92-CE70-43b8-83D8-1AEACD8181E2}");
        #endregion

        #region Get System Objects
        private static IScriptDriverProjects m_projectsDriver = null;
        private static IComposerHelper m_composerHelper = null;
        private static IScriptEngine m_scriptEngine = null;
        public static IComposerHelper CH
        {
            get
            {
                // Created on first read and cached; the setter can replace the cached helper, and
                // setting null makes the next read create a new one.
                if (m_composerHelper == null)
                {
                    m_composerHelper = (IComposerHelper)ComponentManager.Singleton.CreateInstance(COMPOSER_HELPER);
                }
                return m_composerHelper;
            } 
            set { m_composerHelper = value; }
        }
        public static IScriptEngine ScriptEngine
        {
            get
            {
                if (m_scriptEngine == null)
                {
                    // Unlike the other two, the script engine is fetched as a shared system
                    // instance by its interface's full type name rather than created from a GUID.
                    m_scriptEngine = (IScriptEngine)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IScriptEngine).FullName);
                }
                return m_scriptEngine;
            }
        }
        public static IScriptDriverProjects ProjectDriver
        {
            get
            {
                // If creation yields null, nothing is cached and every access tries again;
                // GetAllModuleInstanceScriptObjects treats null as no script system.
                if (m_projectsDriver == null)
                {
                    m_projectsDriver = CreateInstance<IScriptDriverProjects>(SDH.PROJECT_DRIVER);
                }
                return m_projectsDriver;
            }
        }
        #endregion

        #region Access project objects
        public static T CreateInstance<T>(Guid gd)
        {
            return (T)ComponentManager.Singleton.CreateInstance(gd);
        }
        /// <summary>
        /// Loads the object for reading and casts its payload to T; the cast throws
        /// InvalidCastException when the stored object is not a T.
        /// </summary>
        public static T GetObjToRead<T>(int nProj, Guid gdObj)
        {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProj, gdObj);
            return (T)mo.Object;
        }
        public static T GetObjToRead<T>(IScriptObject scrObj)
        {
            return GetObjToRead<T>(scrObj.handle, scrObj.guid);
        }
        /// <summary>
        /// Opens the object for modification; pair this with Commit on its meta object, as
        /// CommitWrapper does when disposed.
        /// </summary>
        public static T GetObjToWrite<T>(int nProj, Guid gdObj)
        {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(nProj, gdObj);
            return (T)mo.Object;
        }
        public static void Commit(IMetaObject metaObject)
        {
            SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
        }
        public static T GetObjToWrite<T>(IScriptObject scrObj)
        {
            return GetObjToWrite<T>(scrObj.handle, scrObj.guid);
        }
        public static IMetaObjectStub GetStub(int nProj, Guid gd)
        {
            return SystemInstances.ObjectMgr.GetMetaObjectStub(nProj, gd);
        }
        /// <summary>
        /// Filters on the stub's ObjectType, so only matching objects are loaded; the enumeration
        /// is lazy and queries the object manager as the caller iterates.
        /// </summary>
        public static IEnumerable<T> GetAllObjectsOfType<T>(int nProj)
        {
            foreach (Guid gd in SystemInstances.ObjectMgr.GetAllObjects(nProj))
            {
                IMetaObjectStub ms = SystemInstances.ObjectMgr.GetMetaObjectStub(nProj, gd);
                if (typeof(T).IsAssignableFrom(ms.ObjectType))
                {
                    yield return GetObjToRead<T>(nProj, gd);
                }
            }
        }
        /// <summary>
        /// Declared inside SDH, so every Predicate parameter in this class uses this delegate type.
        /// </summary>
        public delegate bool Predicate<T>(T obj);
        /// <summary>
        /// Unlike the overload above, this loads every object to test its runtime type and the
        /// predicate, then calls GetObjToRead again for each match it returns.
        /// </summary>
        public static IEnumerable<T> GetAllObjectsOfType<T>(int nProj, Predicate<T> pred)
        {
            foreach (Guid gd in SystemInstances.ObjectMgr.GetAllObjects(nProj))
            {
                IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProj, gd);
                if (typeof(T).IsAssignableFrom(metaObject.Object.GetType()))
                {
                    if (pred((T)metaObject.Object))
                        yield return GetObjToRead<T>(nProj, gd);
                }
            }
        }
        #endregion

        #region Get projects and ElreVia internals
        public static IList<IExtendedObject<IScriptObject>> GetAllModuleInstanceScriptObjects(Predicate<IModuleInstance> pred)
        {
            // Items are collected in a list made by the script engine, and every return path
            // copies that list through Cast into a new List of the same items.
            IList<object> lstRes = ScriptEngine.CreatePythonList();
            if (ProjectDriver == null)
            {
                // no Script-System -> empty list
                return lstRes.Cast<IExtendedObject<IScriptObject>>().ToList();
            }

            // create new set of script objects only
            {
                IProject prj = SystemInstances.Engine.Projects.PrimaryProject;
                if (prj == null)
                    // no open project -> empty list
                    return lstRes.Cast<IExtendedObject<IScriptObject>>().ToList();
                // Only the primary project is searched, and each match is wrapped for the primary
                // script project because no project is passed to CreateScriptObject.
                foreach (IModuleInstance mi in GetAllObjectsOfType<IModuleInstanceObject>(prj.Handle))
                {
                    if (pred(mi))
                        lstRes.Add(CreateScriptObject(mi.InstanceGuid, null));
                }
            }
            return lstRes.Cast<IExtendedObject<IScriptObject>>().ToList();
        }
        public static IList<T> CreatePythonListOfTpye<T>(IEnumerable<T> list)
        {
            IList<object> lstRes = ScriptEngine.CreatePythonList();
            if (list != null)
                foreach (T o in list)
                    lstRes.Add(o);
            // A null input gives an empty list; the items pass through an engine list and come
            // back as a new List cast to T.
            return lstRes.Cast<T>().ToList();
        }
        public static IExtendedObject<IScriptObject> CreateScriptObject(Guid gd, IExtendedObject<IScriptProject> project)
        {
            if (project == null)
            {
                // no project given -> use the primary project
                return ProjectDriver.CreateScriptObject(ProjectDriver.PrimaryScriptProject, gd);
            }
            return ProjectDriver.CreateScriptObject(project, gd);
        }
        public static bool IsOfType<T>(IScriptObject scriptObj)
        {
            // Null gives false; otherwise only the stub's type is checked, so the object itself is
            // not loaded.
            if (scriptObj == null) return false;
            IMetaObjectStub stub = GetStub(scriptObj.handle, scriptObj.guid);
            return typeof(T).IsAssignableFrom(stub.ObjectType);
        }
        #endregion

        #region String utilities
        public static bool StrEqIC(string first, string second)
        {
            // Compares with the invariant culture and ignores case, so "de-DE" equals "DE-de", and
            // two nulls also compare equal.
            return string.Compare(first, second, StringComparison.InvariantCultureIgnoreCase) == 0;
        }
        public class LanguageCode
        {
            private string m_stLanguage;
            private string m_stRegionCountry; // CountryOrRegion

            public LanguageCode(string stCode)
            {
                if (string.IsNullOrEmpty(stCode))
                    throw new ArgumentException("stCode");

                // Splits at the first hyphen only: "de-DE" gives language "de" and region "DE",
                // and "zh-Hant-TW" gives "zh" and "Hant-TW"; "-DE" leaves an empty language and
                // throws below.
                int nIdx = stCode.IndexOf('-');
                if (nIdx != -1)
                {
                    // Code contains language and region/country
                    m_stLanguage = stCode.Substring(0, nIdx);
                    m_stRegionCountry = stCode.Substring(nIdx + 1);
                }
                else
                {
                    // Code only contains language
                    m_stLanguage = stCode;
                    m_stRegionCountry = "";
                }

                if (m_stLanguage.Length == 0)
                    throw new ArgumentException("Invalid language");
            }
            public string Language
            {
                get { return m_stLanguage; }
            }
            public string CountryOrRegion
            {
                get { return m_stRegionCountry; }
            }
            public string FullName
            {
                // Rebuilds the code from its parts, so a code that ends in a hyphen, such as
                // "de-", comes back as "de".
                get { return m_stRegionCountry == "" ? m_stLanguage : (m_stLanguage + "-" + m_stRegionCountry); }
            }
            public override string ToString()
            {
                return FullName;
            }
        }
        #endregion

        #region TextList escape

        public static string GetTextListEntry(int nProj, PELTELOR.ElreVia.Composer.ITextRef textRef)
        {
            if (textRef == null)
                return string.Empty;

            // Looks at every object for a text list whose name matches case-insensitively, then at
            // each row for the id; the first hit is resolved by GetText, and a null reference or
            // no hit gives an empty string.
            foreach (Guid gdTLO in SystemInstances.ObjectMgr.GetAllObjects(nProj))
            {
                IMetaObjectStub stubTLObj = SystemInstances.ObjectMgr.GetMetaObjectStub(nProj, gdTLO);
                if (typeof(ITextListObject).IsAssignableFrom(stubTLObj.ObjectType) &&
                    StrEqIC(stubTLObj.Name, textRef.TextlistName))
                {
                    ITextListObject tl = GetObjToRead<ITextListObject>(nProj, gdTLO);
                    for (int i = 0; i < tl.Count; i++)
                    {
                        ITextListRow row = tl.GetTextListRowAt(i);
                        if (StrEqIC(row.ID, textRef.Id))
                        {
                            return GetText(nProj, ((IObject)tl).MetaObject.ObjectGuid, textRef.TextlistName, textRef.Id);
                        }
                    }
                }
            }
            return string.Empty;
        }

        public static string GetText(int nProj, Guid gdTLO, string stTextlistName, string stId)
        {
            ITextListObject tl = GetObjToRead<ITextListObject>(nProj, gdTLO);
            int nColumn;
            // Returns an empty string when ContainsText reports no text for the id; the column it
            // reports is not used.
            if (!tl.ContainsText(stId, 0, out nColumn))
                return String.Empty;
            SDH.LanguageCode curLang = SDH.GetCurrentUILanguage();
            return SDH.GetTextFromTextList(tl, stId, curLang);
        }

        public static string GetTextFromTextList(ITextListObject tl, string stId, SDH.LanguageCode languageCode)
        {
            List<string> lstLanguages = new List<string>(Fun.Cast<string>((IEnumerable)tl.Languages));
            string lang = null;
            // Tries the full code, then the bare language, then the neutral column, all
            // case-insensitively: with culture "de-AT" and list languages "de" and "en", "de" is
            // chosen; with only "en", the empty neutral name is used.
            if (Fun.Exists<string>(lstLanguages, StrEq(languageCode.FullName)))
            {
                lang = languageCode.FullName;
            }
            else if (Fun.Exists<string>(lstLanguages, StrEq(languageCode.Language)))
            {
                lang = languageCode.Language;
            }
            else
            {
                // use the neutral column
                lang = "";
            }
            return tl.GetTextFromID(stId, lang);
        }
        #endregion

        #region get language
        public static SDH.LanguageCode GetCurrentUILanguage()
        {
            // A culture whose Name is empty, such as the invariant culture, makes the LanguageCode
            // constructor throw ArgumentException.
            return new SDH.LanguageCode(GetCurrentCultureInfo().Name);
        }

        public static CultureInfo GetCurrentCultureInfo()
        {
            ComponentManager cm = ComponentManager.Singleton;
            // Follows the calling thread's UI culture when the component manager starts with the
            // OS culture; otherwise it uses the configured startup culture.
            if (cm.SameStartupCultureAsOS) return Thread.CurrentThread.CurrentUICulture;
            else return cm.SpecificStartupCulture;
        }
        #endregion

        #region Fun.Fun
        public static Fun1<string, bool> StrEq(string stBase)
        {
            // Returns a case-insensitive equality test bound to stBase, used as the search
            // predicate for Fun.Exists.
            return delegate(string st) { return SDH.StrEqIC(stBase, st); };
        }
        #endregion

    }
}
