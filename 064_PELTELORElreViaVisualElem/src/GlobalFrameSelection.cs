/*
 * Stores the persistent settings for a global frame selection: how the value is assigned, a direct
 * variable path, an assign expression and an index expression. Each field is serialized under its
 * own key and copied directly when the object is duplicated. After loading, values still held in
 * the older "AssignDir" key are moved into the field serialized as "AssignDir33".
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElem
{
	[StorageVersionAttribute("3.3.0.0")]
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{F8C6F6C5-051B-44D6-BA67-8D147EE35427}")]
	public class GlobalFrameSelection : GenericObject2, IGlobalFrameSelectionChange
	{
		#region IGlobalFrameSelectionChange Members

		[DefaultDuplication(DuplicationMethod.Direct)]
		[DefaultSerialization("AssignType")]
		[StorageVersionAttribute("3.3.0.0")]
        public AssignType assignType;

		/// <summary>
		/// Read only by AfterDeserialize for migration; no property exposes it.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Direct)]
		[DefaultSerialization("AssignDir")]
		[StorageVersionAttribute("3.3.0.0")]
		internal string stAssignDirectlyOld = string.Empty;

		[DefaultDuplication(DuplicationMethod.Direct)]
		[DefaultSerialization("AssignDir33")]
		[StorageVersionAttribute("3.3.0.0")]
        public string stAssignDirectly = string.Empty;

		[DefaultDuplication(DuplicationMethod.Direct)]
		[DefaultSerialization("AssignExpr")]
		[StorageVersionAttribute("3.3.0.0")]
        public string stAssignExpression = string.Empty;

		[DefaultDuplication(DuplicationMethod.Direct)]
		[DefaultSerialization("IndExpr")]
		[StorageVersionAttribute("3.3.0.0")]
        public string stIndexExpression = string.Empty;

		public override void AfterDeserialize()
		{
			base.AfterDeserialize();

			// Migration runs only while the new field is still empty, so a saved "AssignDir33"
			// value always wins over the old one.
			if (stAssignDirectly == string.Empty && stAssignDirectlyOld != null)
			{
				string[] arPath = stAssignDirectlyOld.Split(new char[]{'.'});
				// For example, "A.B.C.GenElemInst1.X" has a second segment "B" that does not start
				// with GENELEMINST and a fourth segment that does (the check ignores case), so it
				// becomes "C.GenElemInst1.X"; any other path is copied unchanged.
				if (arPath.Length >= 4 && 
					!arPath[1].ToUpperInvariant().StartsWith("GENELEMINST") && 
					arPath[3].ToUpperInvariant().StartsWith("GENELEMINST"))
				{
					// Rejoins the segments from index 2 onward, adding a dot before each one
					// except the first; this builds on the empty value the condition above
					// ensures.
					for (int i = 2; i < arPath.Length; i++)
					{
						if (i > 2)
						{
							stAssignDirectly += ".";
						}
						stAssignDirectly += arPath[i];
					}
				}
				else
				{
					stAssignDirectly = stAssignDirectlyOld;					
				}
			}
		}
		public AssignType Type
		{
			get { return assignType;}
			set { assignType = value;}
		}
		public string AssignDirectly
		{
			get { return stAssignDirectly;}
			set { stAssignDirectly = value;}
		}
		public string AssignExpression
		{
			get { return stAssignExpression; }
			set { stAssignExpression = value;}
		}
		public string IndexExpression
		{
			get { return stIndexExpression; }
			set { stIndexExpression = value;}
		}

		#endregion
	}
}
