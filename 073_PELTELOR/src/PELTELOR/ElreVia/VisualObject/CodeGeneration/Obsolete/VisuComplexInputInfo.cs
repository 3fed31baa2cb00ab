/*
 * Gives each complex input of a visual element a slot in a generated VAR_INPUT array and remembers
 * that slot for the element. Arrays are keyed by input FB name together with implementation name.
 * The first instance of a pair gets a fresh unique variable name from UniqueIdentifierGenerator
 * with the GEN_CIs prefix, and later instances take the next index. The indexer returns the slot
 * string recorded for an element GUID and implementation name. Declarations emits one array
 * declaration for each pair, typed by the implementation name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.Utilities;
using System.Text;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
  /// <summary>
  /// Lookup key that is equal when both the element GUID and the name match, with the name compared
  /// by ordinal string equality.
  /// </summary>
  internal class ComplexInputInstanceKey
  {
		private Guid _gdElement;
    private string _stName;

    public ComplexInputInstanceKey(Guid gdElement, string stName)
		{
			_gdElement = gdElement;
      _stName = stName;
		}
		
    public override bool Equals(object obj)
		{
			if (!(obj is ComplexInputInstanceKey))
			{
				return false;
			}
			ComplexInputInstanceKey key = (ComplexInputInstanceKey)obj;
			return _gdElement == key._gdElement && _stName == key._stName;
		}

    public override int GetHashCode()
    {
      return _gdElement.GetHashCode() ^ _stName.GetHashCode();
    }
  }

  public class ComplexInputInstanceList
	{
    private UniqueIdentifierGenerator _uidgen;
    private Hashtable _htList = new Hashtable();
    private Dictionary<KeyValuePair<string, string>, KeyValuePair<string, int>> _dictArrayDeclarationHelper = new Dictionary<KeyValuePair<string, string>, KeyValuePair<string, int>>();
    public static readonly string VariablePrefix = "GEN_CIs";
    
		public ComplexInputInstanceList(UniqueIdentifierGenerator uidgen)
		{
			_uidgen = uidgen;
		}
    
		public string AddInstance(IVisualElem elem, string stInputFb, IComplexInput input)
		{
      KeyValuePair<string, int> arrayDeclarationHelper;
      if (_dictArrayDeclarationHelper.TryGetValue(new KeyValuePair<string, string>(stInputFb, input.ImplementationName), out arrayDeclarationHelper))
      {
        // The stored value is the highest index used so far. For example, the third instance for
        // the same pair yields name[2], and Declarations then prints ARRAY[0..2].
        arrayDeclarationHelper = new KeyValuePair<string, int>(arrayDeclarationHelper.Key, arrayDeclarationHelper.Value + 1);
        _dictArrayDeclarationHelper[new KeyValuePair<string, string>(stInputFb, input.ImplementationName)] = arrayDeclarationHelper;
      }
      else
      {
        string stParameterName = _uidgen.GetUniqueVariableName(stInputFb, VariablePrefix);
        arrayDeclarationHelper = new KeyValuePair<string, int>(stParameterName, 0);
        _dictArrayDeclarationHelper.Add(new KeyValuePair<string, string>(stInputFb, input.ImplementationName), arrayDeclarationHelper);
      }
      string stParameterEntry = arrayDeclarationHelper.Key + string.Format("[{0}]", arrayDeclarationHelper.Value);
      // Adding the same element and implementation name again overwrites the stored slot but still
      // consumes a new array index.
      _htList[new ComplexInputInstanceKey(elem.Identification, input.ImplementationName)] = stParameterEntry;
      return stParameterEntry;
		}

    public string this[Guid gdElem, string stImplName]
		{
			get
			{
				// Returns null when nothing was added for that pair, because Hashtable's indexer
				// yields null for a missing key.
				string elemitf = (string)_htList[new ComplexInputInstanceKey(gdElem, stImplName)];
				return elemitf;
			}
		}

    public string Declarations
    {
      get
      {
        StringBuilder sb = new StringBuilder(_dictArrayDeclarationHelper.Count * 50);
        sb.AppendLine("VAR_INPUT");
        foreach (KeyValuePair<KeyValuePair<string, string>, KeyValuePair<string, int>> entry in _dictArrayDeclarationHelper)
        {
          sb.AppendLine(string.Format("{0} : ARRAY[0..{1}] OF {2};", entry.Value.Key, entry.Value.Value, entry.Key.Value));
        }
        sb.AppendLine("END_VAR");
        return sb.ToString();
      }
    }
		
  }
}
