/*
 * Decides where method objects may sit in the object tree and reads the type guid of a public
 * object. AcceptsParentObject first applies the extended-programming feature setting to objects
 * being newly created. It then admits interface methods only under interface objects, and POU
 * methods only under POUs whose declaration parses to a function-block operator.
 * CheckRelationships reuses that test for existing objects and then checks each child. The feature
 * setting is looked up through the component manager on every call, and a missing settings manager
 * counts as enabled.
 */
namespace PELTELOR.ElreVia.MethodObject
{
	using System;

    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.InterfaceObject;
    using PELTELOR.ElreVia.POUObject;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Core.Options;

	// implementation of the basic common functions like AcceptsParentObject and TypeGuidFromPublicObject
	internal abstract class Common
	{
        /// <summary>
        /// Looks at no property of the type, so the child loop in CheckRelationships cannot fail
        /// while this returns true.
        /// </summary>
        public static bool AcceptsChildObject(Type childObjectType)
		{
			// we accept every child object type
            return true;
        }

        /// <summary>
        /// Passing true for bObjectIsAlreadyExisting skips the feature-setting gate, so existing
        /// objects remain acceptable when the features are off. The factories pass false,
        /// CheckRelationships passes true.
        /// </summary>
        public static bool AcceptsParentObject(IObject parentObject, Type objectType, bool bObjectIsAlreadyExisting)
        {
            if (!bObjectIsAlreadyExisting && !SupportsExtendedProgrammingFeatures)
                return false;

            if (parentObject != null)
            {
                // IsAssignableFrom lets any type implementing the method interface qualify, not
                // just the exact interface type.
                if (typeof(IInterfaceMethodObject).IsAssignableFrom(objectType) &&
                    parentObject is IInterfaceObject)
                {
                    return true;
                }

                if (typeof(IPOUMethodObject).IsAssignableFrom(objectType) &&
                    parentObject is IPOUObject)
                {
                    // The parent's kind alone is not enough here; its declaration text has to be
                    // parsed.
                    return IsFunctionBlock(parentObject);
                }
            }

            // A null parent, or any other pairing of object type and parent kind, is rejected.
            return false;
        }

        /// <summary>
        /// Tokenizes the POU's declaration snippet until the first POU operator token or the end
        /// marker, and returns true only when that operator is FunctionBlock. A declaration with no
        /// operator token leaves parentOperator at Unknown and yields false.
        /// </summary>
        private static bool IsFunctionBlock(IObject obj)
        {
            IPOUObject pou = obj as IPOUObject;

            if (obj == null)
                return false;

            // The hard cast throws InvalidCastException if the interface object does not provide
            // snippets.
            string declaration = ((ILanguageModelSnippetProvider)pou.Interface).GetDeclarationSnippet();

            if (declaration != null)
            {
                IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(declaration);
                System.Diagnostics.Debug.Assert(scanner != null);

                IToken token = new PELTELOR.ElreVia.Core.LanguageModel.Token();
                Operator parentOperator = Operator.Unknown;
                // The break at the first POU operator means only the leading operator decides the
                // result, whatever follows it in the text.
                while (scanner.GetNext(ref token) != TokenType.EXT)
                {
                    if (token.Type == TokenType.POUOPERATOR)
                    {
                        parentOperator = scanner.GetOperator(token);
                        break;
                    }
                }

                return (parentOperator == Operator.FunctionBlock);
            }
            return false;
        }
        
        /// <summary>
        /// Returns 0 when everything is accepted, -1 when the parent is rejected, and otherwise the
        /// 1-based index of the first rejected child. For example, a rejection of childObjects[2]
        /// returns 3. A null parent or a null array skips that check.
        /// </summary>
        public static int CheckRelationships(IObject parentObject, IObject[] childObjects, Type objectType)
		{
			if (parentObject != null)
			{
				if (!AcceptsParentObject(parentObject, objectType, true))
					return -1;
			}

			if (childObjects != null)
			{
				for (int i = 0; i < childObjects.Length; ++i)
				{
					if (!AcceptsChildObject(childObjects[i].GetType()))
						return i + 1;
				}
			}

			return 0;
		}

        private static bool SupportsExtendedProgrammingFeatures
        {
            get
            {
                IFeatureSettingsManager manager = FeatureSettingsMgr;
                // With no settings manager registered, the features count as supported.
                return (manager == null) || (manager.GetFeatureSettingValue("language-model", "support-extended-programming-features", true));
            }
        }

        private static IFeatureSettingsManager FeatureSettingsMgr
        {
            get
            {
                // Checking availability first means GetSystemInstance is only asked for a
                // registered instance; otherwise null is returned.
                if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IFeatureSettingsManager).FullName))
                {
                    return (IFeatureSettingsManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFeatureSettingsManager).FullName);
                }
                return null;
            }
        }

        /// <summary>
        /// Reads TypeGuidAttribute declared on the runtime type itself, since inherit is false. A
        /// subclass without its own attribute therefore throws ArgumentException. The POU factory
        /// uses this to turn the chosen implementation factory into a batch-argument string.
        /// </summary>
        public static Guid TypeGuidFromPublicObject(object obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}

            object[] attrs = obj.GetType().GetCustomAttributes(typeof(TypeGuidAttribute), false);
			if (attrs.Length == 0)
			{
				throw new ArgumentException("obj is no public type because there is no typeguid attribute", "obj");
			}

            return ((TypeGuidAttribute)attrs[0]).Guid;
		}
	}

} // namespace PELTELOR.ElreVia.MethodObject
