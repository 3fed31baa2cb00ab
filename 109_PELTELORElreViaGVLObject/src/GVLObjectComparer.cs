using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ProjectCompare;


namespace PELTELOR.ElreVia.GVLObject {
	/////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Implementation of IObjectComparer that gives the comparison result based on the given objects. Should be used for:
	/// - GVLObject
	/// </summary>
	[TypeGuid("{701A4B71-543B-4428-A677-6B0B7D0B67A0}")]
	public class GVLObjectComparer : IObjectComparer {
		#region Data members
		/// <summary>
		/// Type Guid
		/// </summary>
		static readonly Guid GUID_GENERICEMBEDDEDOBJECTCOMPARER = new Guid("{9EE72152-98C3-437b-81AD-FE91FCC3DD99}");
		/// <summary>
		/// Singleton instance
		/// </summary>
		static readonly IObjectComparer GENERICEMBEDDEDOBJECTCOMPARER = (IObjectComparer)ComponentManager.Singleton.CreateInstance(GUID_GENERICEMBEDDEDOBJECTCOMPARER);
		#endregion

		#region IObjectComparer Members

		/// <summary>
		/// IObjectComparer.AcceptsObjectType()
		/// </summary>
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes) {
			//object comparer can only work with object deriving from GVLObject or VarPersistentObject
			return objectType != null && (typeof(GVLObject).IsAssignableFrom(objectType) || typeof(VarPersistentObject).IsAssignableFrom(objectType));
		}


		/// <summary>
		/// IObjectComparer.CheckEquality()
		/// </summary>
		public bool CheckEquality(IObject leftObject, IObject rightObject, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties) {
			// Basic equality runs first, and && skips the embedded comparison when it fails. The
			// ignore flags only reach the embedded comparison, so bIgnoreProperties does not skip
			// the property check.
			bool bRes = CheckBasicEquality(leftObject, rightObject) && GENERICEMBEDDEDOBJECTCOMPARER.CheckEquality(leftObject, rightObject, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);
			return bRes;
		}


		#endregion

		/// <summary>
		/// check the equality of the GVL/VPO objects, not including the objects that are embedded
		/// </summary>
		internal static bool CheckBasicEquality(IObject leftObject, IObject rightObject) {
			GVLObject leftGVLObject = leftObject as GVLObject;
			GVLObject rightGVLObject = rightObject as GVLObject;
			// Two GVLs compare parameter flag, attribute setting and network properties. If only
			// one side is a GVLObject, or either is null, the else branch needs both to be
			// VarPersistentObject and otherwise returns false.
			if (leftGVLObject != null && rightGVLObject != null) {
				return leftGVLObject.ParameterList == rightGVLObject.ParameterList
				   && leftGVLObject.AddAttributeSubsequent == rightGVLObject.AddAttributeSubsequent
				   && EqualNetVarProperties(leftGVLObject.NetVarProperties, rightGVLObject.NetVarProperties);
			} else {
				VarPersistentObject leftVarPersObject = leftObject as VarPersistentObject;
				VarPersistentObject rightVarPersObject = rightObject as VarPersistentObject;
				return leftVarPersObject != null && rightVarPersObject != null && EqualNetVarProperties(leftVarPersObject.NetVarProperties, rightVarPersObject.NetVarProperties);
			}
		}

		/// <summary>
		/// Check if two netvar property objects have equal properties
		/// </summary>
		private static bool EqualNetVarProperties(INetVarProperties leftNetVarProperties, INetVarProperties rightNetVarProperties) {
			// Two missing property sets count as equal; exactly one missing counts as different.
			if (leftNetVarProperties == null && rightNetVarProperties == null) {
				return true;
			}
			if (leftNetVarProperties == null || rightNetVarProperties == null) {
				return false;
			}

			// Task start and end slots are compared separately, in addition to HasEqualSettings.
			return leftNetVarProperties.HasEqualSettings(rightNetVarProperties)
				&& leftNetVarProperties.guidTaskEndSlot == rightNetVarProperties.guidTaskEndSlot
				&& leftNetVarProperties.guidTaskStartSlot == rightNetVarProperties.guidTaskStartSlot;
		}
	}
}
