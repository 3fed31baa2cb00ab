/*
 * Adds follow-on renames when a property is renamed. For each requested property rename it asks
 * the cross-reference service for signatures related to the getter and setter. For each related
 * property accessor whose original name carries the old property name, it queues a rename of that
 * accessor's property to the new name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.PropertyObject
{
	[TypeGuidAttribute("{ea0a4e89-1609-4ee0-82ce-8a0ce36583c2}")]
	public class RefactoringDerivedMethodInjector : IProvideDependentRefactorings
	{
		private static readonly ICrossReferenceService s_csService = ((ICrossReferenceService)ComponentManager.Singleton.InstanceFactory.
			CreateInstance(new Guid("{46B78F02-D871-41DF-A993-382AFF8FC20C}"), null));

		private static readonly IRefactoringService s_refactoringHelper = (IRefactoringService)
			ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IRefactoringService).FullName);
		private const SignatureRelationFlags FLAGS = 
			SignatureRelationFlags.UseOriginalNames
			| SignatureRelationFlags.ExcludeImplicitlyDeclaredDotNetInterfaceMembers
			| SignatureRelationFlags.ExcludeBaseMethods
			| SignatureRelationFlags.ExcludeDotNetEventHelpers
			| SignatureRelationFlags.ExcludeValueTypeMethods;

		public void ProvideDependentRefactorings(RefactoringCollectDependingRefactoringsEventArgs args)
		{
			// Keyed by owning object GUID and upper-cased property name, so a property already
			// being renamed is not added twice; new operations join the map as they are created.
			var allRenames = new Dictionary<Tuple<Guid, string>, IRefactoringRenamePropertyOperation>();
			foreach(var ren in args.Operation.OfType<IRefactoringRenamePropertyOperation>())
			{
				allRenames[Tuple.Create(ren.Signature.ObjectGuid, ren.OldName.ToUpperInvariant())] = ren;
			}
			// Iterates a snapshot of the initial operations because the loop adds entries to the
			// dictionary.
			foreach(var op in allRenames.Values.ToArray())
			{
				foreach(var sig in new ISignature[]
				{
					op.Getter, op.Setter 
				})
				{
					if(sig == null) continue;
					var relations = s_csService.GetRelatedSignatures(sig, FLAGS);
					foreach(var rel in relations)
					{
						if (!rel.Signature.HasAttribute("property")) continue;
						var sMethodName = rel.Signature.Name;
						// Accessor names are the property name behind a five-character prefix, so
						// __GETValue gives Value; a bare prefix is skipped.
						if (sMethodName.StartsWith("__GET") || sMethodName.StartsWith("__SET"))
						{
							var guidParent = rel.Signature.ParentObjectGuid;
							var sPropName = sMethodName.Substring(5);
							if (sPropName.Length <= 0) continue;
							var keyMethod = Tuple.Create(guidParent, sPropName.ToUpperInvariant());
							if (allRenames.ContainsKey(keyMethod)) continue;
							// Compared on the original name, ignoring case, so only accessors of a
							// property with the renamed property's old name are followed.
							var sOrgPropName = rel.Signature.OrgName.Substring(5);
							if (!sOrgPropName.Equals(op.OldName, StringComparison.OrdinalIgnoreCase)) continue;
							var newRen = s_refactoringHelper.Factories.CreateRenamePropertyOperation(
								guidParent, sOrgPropName, rel.Reason, op.NewName);
							allRenames.Add(keyMethod, newRen);
							args.AddOperation(newRen);
						}
					}
				}
			}
		}
	}
}
