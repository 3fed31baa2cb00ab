/*
 * Textual implementation of multiple-usage instances: structures are grouped case-insensitively by
 * type name in _htTypeInstanceMap and also registered in the base class by type and key. Each
 * MultipleUsageStructure_Textual records one assignment value per instance path, and the outer
 * GetAssignments flattens all of them into structured-text assignment lines, type by type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
	internal class MultipleUsageInstances_Textual : MultipleUsageInstances_Base
	{
		/// <summary>
		/// Maps a type name, ignoring case, to an ArrayList of the structures added for it, in
		/// insertion order.
		/// </summary>
		protected CaseInsensitiveHashtable _htTypeInstanceMap = new CaseInsensitiveHashtable();

		internal MultipleUsageInstances_Textual(IUniqueNameProvider namesprov, CodeGenContext context)
			:base(namesprov, context)
		{
		}

		public IEnumerable<string> GetAssignments()
		{
			List<string> ret = new List<string>();

            foreach (string key in _htTypeInstanceMap.Keys)
            {
				// The base indexer supplies the structures of each type; the foreach casts each to
				// MultipleUsageStructure_Textual.
				foreach (MultipleUsageStructure_Textual mus in this[key])
				{
					ret.AddRange(mus.GetAssignments());
				}
            }

			return ret;
		}

		#region implementation of MultipleUsageInstances_Base

		protected override MultipleUsageStructure_Base CreateMultipleUsageStructure(
			ITypeNode tnBase,
			string stInstanceName)
		{
			return new MultipleUsageStructure_Textual(tnBase, stInstanceName, _context);
		}

		protected override void DoAddInstance(string stType, MultipleUsageStructure_Base mus)
		{
			ArrayList arrInstances;
			// The first instance of a type creates its list; later ones are appended in order.
			if (_htTypeInstanceMap.ContainsKey(stType))
			{
				arrInstances = (ArrayList)_htTypeInstanceMap[stType];
			}
			else
			{
				arrInstances = new ArrayList();
				_htTypeInstanceMap[stType] = arrInstances;
			}
			arrInstances.Add(mus);

			// and keep it in the base class too
			this[stType, mus.Key] = mus;
		}

		protected override IEnumerable<string> Types
		{
			get 
			{
                // Returns a snapshot of the type names, so later additions do not change a list
                // already handed out.
                List<string> types = new List<string>(_htTypeInstanceMap.Count);
                foreach (string sTypename in _htTypeInstanceMap.Keys)
                {
                    types.Add(sTypename);
                }

				return types;
			}
		}

		protected override IEnumerable<MultipleUsageStructure_Base> GetByType(string type)
		{
            // An unknown type yields an empty array, not null; a known type yields a copy, so
            // callers cannot change the stored list.
            if (!_htTypeInstanceMap.ContainsKey(type))
            {
				return new MultipleUsageStructure_Base[0];
            }
            else
            {
                // make a copy and return that one

                ArrayList arrToCopy = (ArrayList)_htTypeInstanceMap[type];
                MultipleUsageStructure_Base[] mus = new MultipleUsageStructure_Base[arrToCopy.Count];
                arrToCopy.CopyTo(mus);
				return mus;
            }
		}

		#endregion

		#region implementation of MultipleUsageStructure_Textual

		/// <summary>
		/// specialized MultipleUsageStructure for textual language.
		/// Stores initialized variables 
		/// </summary>
		protected class MultipleUsageStructure_Textual : MultipleUsageStructure_Base
		{
			/// <summary>
			/// Maps an instance path, ignoring case, to its IAssignmentValue.
			/// </summary>
			protected readonly CaseInsensitiveHashtable _htVarValueMap = new CaseInsensitiveHashtable();

			public MultipleUsageStructure_Textual(
				ITypeNode tnBase,
				string stInstanceName,
				CodeGenContext context)
				: base(
					tnBase, 
					stInstanceName,
					context)
			{
				// Init runs in the constructor body, when _htVarValueMap already exists through
				// its field initializer.
				Init(tnBase);
			}

			public IEnumerable<string> GetAssignments()
			{
				List<string> ret = new List<string>(_htVarValueMap.Count);
				foreach (DictionaryEntry de in _htVarValueMap)
				{
					// Null values are skipped. An InitializationStatement rewrites its own
					// statement for this instance; any other value gives instance.path := value,
					// e.g. instance mu1, path a.b, value 5 gives mu1.a.b := 5.
					if (de.Value != null)
					{
						InitializationStatement stmt = de.Value as InitializationStatement;
						if (stmt != null)
						{
							ret.Add(stmt.ReplacedStmt(_stInstance));
						}
						else
						{
							string stKey = (string)de.Key;
							string stValue = ((IAssignmentValue)de.Value).StringRepresentation;
							ret.Add(string.Format("{0}.{1} := {2}", _stInstance, stKey, stValue));
						}
					}
				}
				return ret;
			}

			#region implementation of MultipleUsageStructure_Base

			protected override void AssignVariableValue(string instancePath, IAssignmentValue value)
			{
				// last one wins
				_htVarValueMap[instancePath] = value;
			}

			protected override bool TryGetVariableValue(string instancePath, out IAssignmentValue value)
			{
				// A path stored with a null value still returns true, with value null.
				if (_htVarValueMap.ContainsKey(instancePath))
				{
					value = (IAssignmentValue)_htVarValueMap[instancePath];
					return true;
				}
				value = null;
				return false;
			}

			protected override int VariableValueCount
			{
				get
				{
					return _htVarValueMap.Count;
				}
			}

			protected override IAssignmentValue GetAssignmentValue(IBasicTypeNode tn)
			{
                // A null result from the generator gives null here, so no AssignmentValue ever
                // wraps a null string.
                string stInit = VarAssignGeneratorVisitor_Textual.GenerateBasicNodeAssignmentValue(tn, _context.OptionalTypesMap);
				if (stInit == null)
					return null;
                return new AssignmentValue(stInit);
			}

			class AssignmentValue : IAssignmentValue
			{
				public AssignmentValue(string value)
				{
					Debug.Assert(value != null, "value != null");
					_value = value;
				}

				private string _value;
				public string StringRepresentation
				{
					get { return _value; }
				}

				/// <summary>
				/// Replaces the stored text with the result of Utilities.DoAnyStringCast, so
				/// StringRepresentation returns the cast form afterwards.
				/// </summary>
				public void InsertAnyToStringCast()
				{
					_value = Utilities.DoAnyStringCast(_value);
				}
			}

			#endregion
		}
		#endregion
	}
}
