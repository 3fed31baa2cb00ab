using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Refactoring;

namespace PELTELOR.ElreVia.NavigatorControl
{
	/// <summary>
	/// Refactoring definitions for the NavigatorControl package.
	/// </summary>
	[TypeGuid("{6792203A-646E-45E7-9317-C6A5024A2E00}")]
	public class NavigatorControlAutomaticRefactoringOperationDefinitions : IAutomaticRefactoringOperationDefiner
	{
		internal static readonly Guid ConfigContext_Navigator = new Guid("{5146F6D9-6EE8-4406-B2EF-E0096E431E34}");
		internal static readonly Guid ConfigDesc_RenameObject = new Guid("{0BBE53AD-89AE-479A-8D87-804E90B5F3C0}");

		#region IAutomaticRefactoringOperationDefiner Members
		/// <summary>
		/// Gets all contexts (pairs of GUIDs and name strings) that refactoring operations are defined in.
		/// </summary>
		public IEnumerable<KeyValuePair<Guid, string>> DefinedContexts
		{
			get
			{
				// This class defines no contexts of its own.
				yield break;
			}
		}

		/// <summary>
		/// Gets all refactoring operations (pairs of GUIDs and description strings) that are possible.
		/// </summary>
		public IEnumerable<KeyValuePair<Guid, string>> DefinedOperations
		{
			get
			{
				// It defines no operations of its own either.
				yield break;
			}
		}

		/// <summary>
		/// Gets all refactoring operations (pairs of context guid and refactoring operation guid) that are available.
		/// </summary>
		public IEnumerable<KeyValuePair<Guid, Guid>> AvailableOperations
		{
			get
			{
				// This only marks the rename operation as available in the navigator context. Both
				// GUIDs must stay stable, since they identify the pair.
				yield return new KeyValuePair<Guid, Guid>(ConfigContext_Navigator, ConfigDesc_RenameObject);
			}
		}
		#endregion
	}
}
