/*
 * Static relationship rules that ResourceObject forwards its IGenericObject calls to: any child
 * type is accepted, and the object may only sit at the root of the tree, with no parent. Strings
 * is an empty class used only as a type key.
 */
using System;
using System.Resources;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.ResourceObject
{
	[TypeGuid("{5B2A7D43-D8F7-43d0-ACCA-87029CEDD07C}")]
	abstract class Common 
	{
        public static bool AcceptsChildObject(Type childObjectType)
        {
            return true;
		}

        public static bool AcceptsParentObject(IObject parentObject)
        {
            return parentObject == null;
		}

        /// <summary>
        /// Children are not inspected; the result is -1 whenever a parent is given and 0 for a root
        /// placement.
        /// </summary>
        public static int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            if (parentObject != null)
                return -1;
            return 0;
		}
	}

	class Strings
	{
		public Strings()
		{
		}
	}
}
