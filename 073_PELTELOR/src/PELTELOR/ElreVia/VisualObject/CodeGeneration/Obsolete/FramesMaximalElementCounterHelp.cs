using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
	/// <summary>
	/// Helper class for counting maximal elments in frames. The counted elements are stored in an array dim [0..x].
	/// </summary>
	internal class FramesMaximalElementCounterHelp
	{
		public FramesMaximalElementCounterHelp(string stBaseVarName)
		{
#if DEBUG
			if (stBaseVarName == null)
				throw new ArgumentNullException("stBaseVarName");
#endif
			_stVarName = stBaseVarName;
		}

		public void AddElement(IVisualElem elem)
		{
			if (elem.IsFrame)
				_dictCalculatedFrames.Add(elem, _dictCalculatedFrames.Count);
		}

		public string GetInitializationCode(ILibraryIdentifiers idents, ElementInstanceNameHelper_Textual instanceNames)
		{
			Dictionary<int, IVisualElem> hlp = new Dictionary<int, IVisualElem>();
			foreach (var kvp in _dictCalculatedFrames)
			{
				hlp.Add(kvp.Value,kvp.Key);
			}

			StringBuilder sb = new StringBuilder(30 * _dictCalculatedFrames.Count);
			{
				for (int i = 0; i < _dictCalculatedFrames.Count; i++)
				{
					string st = instanceNames.GetArrayInstanceName(hlp[i].InstanceName);
					sb.AppendLine(string.Format("{0}[{1}] := DWORD_TO_INT({2}({3}));", _stVarName, i, idents.Visu_FctGetMaximalElements, st));
				}
				return sb.ToString();
			}
		}

		public string GetMaxElementCount(IVisualElem elem)
		{
			int iIndex;

			if (_dictCalculatedFrames.TryGetValue(elem, out iIndex))
				return string.Format("{0}[{1}]", _stVarName, iIndex);
			else
				return "1";
		}

		public bool Necessary()
		{
			return _dictCalculatedFrames.Count > 0;
		}

		internal VarInfo GetDeclaration()
		{
			VarInfo fmecounterInfo = VarInfo.Create();
			fmecounterInfo.vartype = Core.LanguageModel.Operator.Ende;
			fmecounterInfo.type = string.Format("ARRAY[0..{0}] OF INT", _dictCalculatedFrames.Count - 1);
			fmecounterInfo.name = _stVarName;
			return fmecounterInfo;
		}

		private string _stVarName;
		private Dictionary<IVisualElem, int> _dictCalculatedFrames = new Dictionary<IVisualElem, int>();
	}
}
