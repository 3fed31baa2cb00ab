/*
 * Holds one group's access right as three flags and answers the tree table view's value requests
 * column by column. Setting a right clears the other two flags. SetValue applies a checkbox edit
 * and then uses the model's shared node array and last-edited index to adjust other rows. In the
 * layer model it pushes rights outward from the edited row so that each row is no lower than the
 * row above it. In both modes it raises the group named "None" when another row holds a higher
 * right. Rows are flat root nodes with no children.
 */
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.PropertyView
{
	public class AccessRightsNode : ITreeTableNode
	{
        #region constants and readonly members
		public const int COLIDX_GROUP = 0;
		public const int COLIDX_OPERABLE = 1;
		public const int COLIDX_VISIBLE = 2;
        public const int COLIDX_INVISIBLE = 3;

        /// <summary>
        /// Loaded once in the static constructor and shared by all rows.
        /// </summary>
        private static readonly Image IMAGE_GROUP;
        #endregion

        #region class members
        private AccessRightsModel _model;
		private string _groupname;
		private bool _bOperable;
		private bool _bVisible;
		private bool _bInvisible;
		#endregion

		#region Constructor
		/// <summary>
		/// An AccessRight other than the three known values leaves all flags false, and
		/// GetNodeAccessRight then reports the row as Invisible.
		/// </summary>
		public AccessRightsNode(IVisuAccessRightInfo groupAndRight, AccessRightsModel model)
		{
			_groupname = groupAndRight.GroupName;
			if (groupAndRight.AccessRight == VisuAccessRightType.Operable)
			{
				_bOperable = true;
			}
			else if (groupAndRight.AccessRight == VisuAccessRightType.OnlyVisible)
			{
				_bVisible = true;
			}
			else if (groupAndRight.AccessRight == VisuAccessRightType.Invisible)
			{
				_bInvisible = true;
			}
			_model = model;
		}

        static AccessRightsNode()
        {
            // Load Image
            System.Drawing.Icon ico = Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(AccessRightsNode), "PELTELOR.ElreVia.PropertyView.Resources.UsersAndGroupsSmall.ico");
            IMAGE_GROUP = Bitmap.FromHicon(ico.Handle);
        }
        #endregion

        #region ITreeTableNode Members

        /// <summary>
        /// Column 0 returns icon-and-name cell data, columns 1 to 3 return the boxed flags, and any
        /// other index returns null.
        /// </summary>
        public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case COLIDX_GROUP:
                    return new IconLabelTreeTableViewCellData(IMAGE_GROUP, _groupname);
				case COLIDX_OPERABLE:
					return _bOperable;
				case COLIDX_VISIBLE:
					return _bVisible;
				case COLIDX_INVISIBLE:
					return _bInvisible;
				default:
					return null;
			}
		}

		/// <summary>
		/// Applies an edit to this row and then corrects the other rows. The model's changed index
		/// is taken to be this row's index.
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
			AccessRightsNode[] accessData = _model.GetAllNodes();
			int iRightLength = accessData.Length;
			int changedNodeIndex = _model.GetChangedNodeIndex();
			bool isValueSettable = true;
			int noneIndex = -1;

			// The "None" group may not be set below the highest right held by any other row. The
			// maximum starts at Operable and rises with each other row, compared by enum value. If
			// the chosen right is lower, nothing is changed.
			if (this._groupname.Equals("None"))
			{
				// An unchecked box maps to Invisible here.
				VisuAccessRightType chosenRightType = GetSetRight(nColumnIndex, value);
				VisuAccessRightType maxRigthType = VisuAccessRightType.Operable;
				noneIndex = changedNodeIndex;

				for (int i = 0; i < iRightLength; i++)
				{
					if (i != changedNodeIndex)
					{
						if (maxRigthType < accessData[i].GetNodeAccessRight())
						{
							maxRigthType = accessData[i].GetNodeAccessRight();
						}
					}
				}
				if (chosenRightType < maxRigthType)
				{
					isValueSettable = false;
				}
			}
            
			if (_model.UseLayerModel())
			{
				if (isValueSettable)
				{
					// No per-row update is made here, because RaiseColumnsChanged below refreshes
					// the view after all neighbours are adjusted.
					SetValueDependingOnLayerModel(nColumnIndex, value, false);					
					if (iRightLength > 1)
					{
						// When the first row is edited, the sweep runs down the list and raises
						// each row to its predecessor's right if it is lower.
						if (changedNodeIndex == 0)
						{
							for (int i = 1; i < iRightLength; i++)
							{
								if (accessData[i]._groupname.Equals("None"))
								{
									noneIndex = i;
								}
								if (accessData[i].GetNodeAccessRight() < accessData[i - 1].GetNodeAccessRight())
								{
									accessData[i].SetNodeAccessRight(accessData[i - 1].GetNodeAccessRight());
								}
							}
						}
						else if (changedNodeIndex == (iRightLength - 1))
						{
							// When the last row is edited, the sweep runs up the list and lowers
							// each row to its successor's right if it is higher.
							for (int i = (iRightLength - 2); i > -1; i--)
							{
								if (accessData[i]._groupname.Equals("None"))
								{
									noneIndex = i;
								}
								if (accessData[i].GetNodeAccessRight() > accessData[i + 1].GetNodeAccessRight())
								{
									accessData[i].SetNodeAccessRight(accessData[i + 1].GetNodeAccessRight());
								}
							}
						}
						else
						{
							// When a middle row k is edited to right R, row k-1 is lowered to R if
							// above it and the change ripples upward, and row k+1 is raised to R
							// if below it and the change ripples downward. With three rows and k =
							// 1, row 0 ends no higher than R and row 2 ends no lower than R.
							for (int i = (changedNodeIndex - 1); i > -1; i--)
							{
								if (accessData[i]._groupname.Equals("None"))
								{
									noneIndex = i;
								}
								if (accessData[i].GetNodeAccessRight() > accessData[i + 1].GetNodeAccessRight())
								{
									accessData[i].SetNodeAccessRight(accessData[i + 1].GetNodeAccessRight());
								}
							}
							for (int i = (changedNodeIndex + 1); i < iRightLength; i++)
							{
								if (accessData[i]._groupname.Equals("None"))
								{
									noneIndex = i;
								}
								if (accessData[i].GetNodeAccessRight() < accessData[i - 1].GetNodeAccessRight())
								{
									accessData[i].SetNodeAccessRight(accessData[i - 1].GetNodeAccessRight());
								}
							}
						}
						// noneIndex is found only among the swept rows, or was set earlier when
						// this row is "None". A "None" row that is not last is raised to at least
						// the last row's right.
						if (noneIndex != -1 && noneIndex != (iRightLength - 1))
						{
							if (accessData[noneIndex].GetNodeAccessRight() < accessData[iRightLength - 1].GetNodeAccessRight())
							{
								accessData[noneIndex].SetNodeAccessRight(accessData[iRightLength - 1].GetNodeAccessRight());
							}
						}
					}
					_model.RaiseColumnsChanged();					
				}
			}
			else
			{
				if (isValueSettable)
				{
					// The immediate update refreshes this row at once, because this branch
					// refreshes all columns only when "None" changes.
					SetValueDependingOnLayerModel(nColumnIndex, value, true);
					if (iRightLength > 1)
					{
						// Finds the "None" row and the highest right among all other rows,
						// starting from Operable. If "None" is lower, it is raised to that
						// maximum.
						VisuAccessRightType maxRigthType = VisuAccessRightType.Operable;
						VisuAccessRightType noneRight = VisuAccessRightType.Invisible;
						for (int i = 0; i < iRightLength; i++)
						{
							if (accessData[i]._groupname.Equals("None"))
							{
								noneIndex = i;
								noneRight = accessData[i].GetNodeAccessRight();
							}
							else if (maxRigthType < accessData[i].GetNodeAccessRight())
							{
								maxRigthType = accessData[i].GetNodeAccessRight();
							}
						}

						if (noneIndex != -1 && noneRight < maxRigthType)
						{
							accessData[noneIndex].SetNodeAccessRight(maxRigthType);
							_model.RaiseColumnsChanged();
						}
					}
				}
			}
		}

        /// <summary>
        /// Maps an edit to the right it would grant. A checked Operable or OnlyVisible box gives
        /// that right. The group column, any unchecked box, a checked Invisible box and unknown
        /// columns all give Invisible.
        /// </summary>
        private VisuAccessRightType GetSetRight(int nColumnIndex, object value)
		{
			VisuAccessRightType type = VisuAccessRightType.Invisible;
			switch (nColumnIndex)
			{
				case COLIDX_GROUP:
					return type;
				case COLIDX_OPERABLE:
					if ((bool)value) type = VisuAccessRightType.Operable;
					return type;
				case COLIDX_VISIBLE:
					if ((bool)value) type = VisuAccessRightType.OnlyVisible;
					return type;
				case COLIDX_INVISIBLE:
					if ((bool)value) type = VisuAccessRightType.Invisible;
					return type;
				default:
					return type;
			}
		}

		/// <summary>
		/// Every row is a leaf of a flat list.
		/// </summary>
		public bool HasChildren { get { return false; } }

        public int ChildCount { get { return 0; } }

        public int GetIndex(ITreeTableNode node)		
        { 
            return _model.Sentinel.GetIndex(node); 
        }
		
        public void SwapChildren(int nIndex1, int nIndex2) { }

        /// <summary>
        /// There are no children, so this always throws.
        /// </summary>
        public ITreeTableNode GetChild(int nIndex)
		{
			throw new System.ArgumentNullException("NoChild");
		}
		
        /// <summary>
        /// Only the group-name column is read-only; the three checkbox columns can be edited.
        /// </summary>
        public bool IsEditable(int nColumnIndex)
		{
			if (nColumnIndex == COLIDX_GROUP) 
            { 
                return false; 
            }
			return true;
		}
		
        public ITreeTableNode Parent{ get { return null; } }

        #endregion

		/// <summary>
		/// Operable takes precedence, then OnlyVisible. Any other state, including all flags false,
		/// counts as Invisible.
		/// </summary>
		public VisuAccessRightType GetNodeAccessRight()
		{
			if (_bOperable) 
            { 
                return VisuAccessRightType.Operable; 
            }
			if (_bVisible) 
            { 
                return VisuAccessRightType.OnlyVisible; 
            }
			return VisuAccessRightType.Invisible;
		}

		/// <summary>
		/// Sets exactly one flag for each of the three known rights, and any other value leaves the
		/// flags as they are. Propagation in SetValue calls this on other rows' instances.
		/// </summary>
		private void SetNodeAccessRight(VisuAccessRightType right)
		{
			switch (right)
			{
				case VisuAccessRightType.Operable: 
					_bOperable = true;
					_bVisible = false;
					_bInvisible = false;
					break;
				case VisuAccessRightType.OnlyVisible:
					_bOperable = false;
					_bVisible = true;
					_bInvisible = false;
					break;
				case VisuAccessRightType.Invisible:
					_bOperable = false;
					_bVisible = false;
					_bInvisible = true;
					break;
				default:
					break;
			}						
		}

		/// <summary>
		/// Checking a box sets that flag and clears the other two. Unchecking returns without any
		/// change, so clearing a row's box never leaves it with no right. With bImmediateUpdate
		/// set, the model raises a change for this row. The group column takes its name from
		/// value.ToString().
		/// </summary>
		public void SetValueDependingOnLayerModel(int nColumnIndex, object value, bool bImmediateUpdate)
		{
			switch(nColumnIndex)
			{
				case COLIDX_GROUP:
					this._groupname = value.ToString();
					break;
				case COLIDX_OPERABLE:
					if ((bool)value)
					{
						this._bOperable = (bool)value;
						this._bInvisible = false;
						this._bVisible = false;
						if(bImmediateUpdate)
						{
							_model.UpdateNode(this);
						}
						break;
					}
					else return;
				case COLIDX_VISIBLE:
					if ((bool)value)
					{
						this._bVisible = (bool)value;
						this._bOperable = false;
						this._bInvisible = false;
						if(bImmediateUpdate)
						{
							_model.UpdateNode(this);
						}
						break;
					}
					else return;
				case COLIDX_INVISIBLE:
					if((bool)value)
					{
                       this._bInvisible = (bool)value;
					   this._bOperable = false;
					   this._bVisible = false;
					   if(bImmediateUpdate)
					   {
							_model.UpdateNode(this);
					   }
					   break;
					}
					else return;
				default:
					break;
			}
		}

		public string GetNodeGroupname()
		{
			return this._groupname;
		}
	}
}
