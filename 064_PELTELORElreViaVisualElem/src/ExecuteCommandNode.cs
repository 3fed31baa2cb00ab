/*
 * One row of the command table, holding the command name and two parameter strings and reporting
 * to its ExecuteCommandModel. It has no children; its parent is the model's sentinel root, where
 * its row index is looked up each time a change is raised. SetValue writes one column and raises
 * the model's value-changed notification only when the text actually differs.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.VisualElem
{
	#region class ExecuteCommandNode

	internal class ExecuteCommandNode : ITreeTableNode
	{
		#region Constructors


		/// <summary>
		/// The model, command and first parameter must be non-null; the shorter constructors fill
		/// the missing parameters with empty strings.
		/// </summary>
		public ExecuteCommandNode(ExecuteCommandModel model, string stCommand, string stParam1, string stParam2)
		{
			if (model == null)
			{
				throw new ArgumentNullException("model");
			}

			if (stCommand == null)
			{
				throw new ArgumentNullException("stCommand");
			}

			if (stParam1 == null)
			{
				throw new ArgumentNullException("stParam1");
			}

			_model = model;
			_stCommand = stCommand;
			_stParam1 = stParam1;
			_stParam2 = stParam2;
		}

		public ExecuteCommandNode(ExecuteCommandModel model, string stCommand, string stParam1) :
			this(model, stCommand, stParam1, string.Empty)
		{
		}

		public ExecuteCommandNode(ExecuteCommandModel model, string stCommand) :
			this(model, stCommand, string.Empty)
		{
		}

		#endregion
		#region Public Properties


		public string Command
		{
			get
				{
					return _stCommand;
				}
		}
		
		public string Param1
		{
			get
				{
					return _stParam1;
				}
		}

		public string Param2
		{
			get
				{
					return _stParam2;
				}
		}

		#endregion

		#region Private Properties

		
		private ExecuteCommandModel Model
		{
			get
			{
				return _model;
			}
		}


		/// <summary>
		/// Looks only at the first parameter after trimming, so a value made only of spaces counts
		/// as empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return (_stParam1.Trim().Length == 0);
			}
		}

		#endregion

		#region ITreeTableNode Members

		public bool HasChildren
		{
			get
			{
				return false;
			}
		}

		public int ChildCount
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Column 0 is the command and columns 1 and 2 are the parameters; any other index throws.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case COLUMNINDEX_COMMAND:
					{
						return _stCommand;
					}
				case COLUMNINDEX_PARAM1:
					{
						return _stParam1;
					}
				case COLUMNINDEX_PARAM2:
					{
						return _stParam2;
					}
					default:
					{
						throw new ArgumentOutOfRangeException("nColumnIndex");
					}
			}
		}

		/// <summary>
		/// Sets the specified string value and returns true, if value has been changed.
		/// </summary>
		/// <param name="stNewValue">New string value.</param>
		/// <param name="stDataValue">String value to modify.</param>
		/// <returns>true, if the string value has been changed.</returns>
		private bool SafeSetStringValue(string stNewValue, ref string stDataValue)
		{
			// Compares with ordinal string equality; the field is assigned even when the values
			// are equal.
			bool fChanged = (stNewValue != stDataValue);
			stDataValue = stNewValue;
			return fChanged;
		}

		/// <summary>
		/// The value must be a string, because the cast throws for any other type. Setting an equal
		/// value raises no event.
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			bool fValueChanged;
			switch (nColumnIndex)
			{
				case COLUMNINDEX_COMMAND:
				{
					fValueChanged = SafeSetStringValue((string)value, ref _stCommand);
					break;
				}
				case COLUMNINDEX_PARAM1:
				{
					fValueChanged = SafeSetStringValue((string)value, ref _stParam1);
					break;
				}
				case COLUMNINDEX_PARAM2:
				{
					fValueChanged = SafeSetStringValue((string)value, ref _stParam2);
					break;
				}
				default:
				{
					throw new ArgumentOutOfRangeException("nColumnIndex");
				}
			}

			if (fValueChanged)
			{
				RaiseValueChanged();
			}
		}

		/// <summary>
		/// As a leaf node, it returns no index or child, and swapping does nothing.
		/// </summary>
		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			return null;
		}

		/// <summary>
		/// The command column is read-only in the editor; only the two parameters can be edited.
		/// </summary>
		public bool IsEditable(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case COLUMNINDEX_COMMAND:
				{
					return false;
				}
				case COLUMNINDEX_PARAM1:
				case COLUMNINDEX_PARAM2:
				{
					return true;
				}
				default:
				{
					throw new ArgumentOutOfRangeException("nColumnIndex");
				}
			}
		}

		public ITreeTableNode Parent
		{
			get
			{
				return Model.Sentinel;
			}
		}

		#endregion

		#region Member Functions

		/// <summary>
		/// Looked up in the sentinel on every call, so it reflects rows moved or removed since this
		/// node was built.
		/// </summary>
		private int Index
		{
			get
			{
				return Model.Sentinel.GetIndex(this);
			}
		}

		private TreeTableModelEventArgs CreateEventArgs()
		{
			return new TreeTableModelEventArgs(null, Index, this);
		}

		private void RaiseValueChanged()
		{
			Model.RaiseValueChanged(CreateEventArgs());
		}

		#endregion

		#region Member Variables

		private ExecuteCommandModel _model;
		
		private string _stCommand;
		
		private string _stParam1;
		
		private string _stParam2;

		#region Class Constants

		private const int COLUMNINDEX_COMMAND = 0;
		private const int COLUMNINDEX_PARAM1 = 1;
		private const int COLUMNINDEX_PARAM2 = 2;

		#endregion

		#endregion		
	}

	#endregion
}
