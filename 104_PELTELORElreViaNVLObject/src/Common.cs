using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ApplicationObject;

using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.NVLObject
{
	#region interface Common

	// Note: Since this is a non-instantiable class, which contains only
	//       static methods, the method implementations are in the scope
	//       of this namespace.

	#region class Common

	/// <summary>
	/// Implementation of common functions for the interface methods, which are defined in the
	/// IObject interface and depend on the type of object. (e.g. check parent/child relationship...)
	/// </summary>
	internal abstract class Common
	{
        #region AcceptsChildObject
        //check if the given object can be inserted as a child to the current object
        /// <summary>
        /// Check if the given object can be inserted as a child to the current object
        /// </summary>
        /// <param name="childObjectType">type of the object that should be inserted</param>
        /// <returns>true if the passed childObject could become a child of this object</returns>
        public static bool AcceptsChildObject(Type childObjectType)
        {
            // Every child type is accepted.
            return true;
        }
        #endregion AcceptsChildObject

        /// <summary>
        /// Requires only an application parent with at least one network variable protocol. The
        /// feature setting and the device lookup are not consulted here.
        /// </summary>
        public static bool AcceptsParentObject(IObject parentObject)
        {
            IApplicationObject2 appl = parentObject as IApplicationObject2;

            if (appl == null)
                return false;

            if (appl.NetVarTargetSettings.ProtocolCount == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Checks the relationships that are defined by the objects for
        /// the parent child relationship that should be created
        /// </summary>
        /// <param name="parentObject">The parent object that should be used</param>
        /// <param name="childObjects">The child objects, that should be used</param>
        /// <returns>zero if the relationship is ok, negative if not</returns>
        public static int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            // Returns 0 only when the parent implements IApplicationObject, matched by interface
            // name. A null parent gives -1, and the child objects are not examined.
            if (parentObject != null)
            {
                if (ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName))
                    return 0;

                return -1;
            }

            return -1;
        }

        /// <summary>
        /// True when the scanner matches a symbol token at the start of the name. A Match result of
        /// zero or less gives false, and only this one Match call is made.
        /// </summary>
        internal static bool CheckIdentifier(string stName)
        {
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stName,
                                        /*case*/ true,
                                        /*keywords*/   true,
                                        /*errors*/     true,
                                        /*cc*/         true);

            System.Diagnostics.Debug.Assert(scanner != null);

            // Lex out the first thing as a symbol.
            IToken token = null;

            if (scanner.Match(TokenType.Symbol, true, out token) <= 0)
                return false;

            return true;
        }

    }
	#endregion class Common

	#region class LocalUniqueIdGenerator
	/// <summary>
	/// Class to generate local IDs, for this NVL-Object only
	/// </summary>
	internal class LocalUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
	{
        /// <summary>
        /// Each explicit IUniqueIdGenerator member forwards to the base implementation.
        /// </summary>
        void IUniqueIdGenerator.Reset()
        {
            base.Reset();
        }

        long IUniqueIdGenerator.GetNext(bool a)
        {
            return base.GetNext(a);
        }

        void IUniqueIdGenerator.Use(long a)
        {
            base.Use(a);
        }

        bool IUniqueIdGenerator.IsUsed(long a)
        {
            return base.IsUsed(a);            
        }

        void IUniqueIdGenerator.RestoreFromString(string a)
        {
            base.RestoreFromString(a);
        }

        string IUniqueIdGenerator.StoreToString()
        {
            return base.StoreToString();
        }
    }
	#endregion class LocalUniqueIdGenerator

	#endregion interface Common
}
