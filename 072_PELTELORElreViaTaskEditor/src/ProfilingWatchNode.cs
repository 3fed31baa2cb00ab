/*
 * Represents one leaf row of the profiling table, wrapping a ProfilingInfoNode. Timing rows open
 * five online watches on variables named "__PRF_<name>.<field>" and turn each incoming value into
 * a display text and a numeric value for sorting and bars. They also raise the model's shared
 * MaxTime and MaxAvgTime, which scale the bar columns of every row; a raised maximum refreshes the
 * whole model, while any other change refreshes only this row. Coverage rows open no watches and
 * instead show the count of unreached statements when the info node reports a change.
 * ReleaseWatches must be called to detach and free the watches.
 */
#region Using directives
using System;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.Core.Online;
using System.Drawing;
using System.Collections;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Core.LanguageModel;
#endregion

namespace PELTELOR.ElreVia.TaskEditor
{
	internal class ProfilingWatchNode : ITreeTableNode
	{
		#region Const
		/// <summary>
		/// Column indices shared with the window's column weights and sorting; columns 0 to 5 have
		/// a stored text and value, and the two bar columns are computed on request.
		/// </summary>
		public const int COLUMN_ELEMENTNAME		= 0;
		public const int COLUMN_MINTIME				= 1;
		public const int COLUMN_MAXTIME				= 2;
		public const int COLUMN_AVGTIME				= 3;
		public const int COLUMN_VARTIME				= 4;
		public const int COLUMN_AVGCOUNT				= 5;
	
		public const int COLUMN_MINMAXBAR			= 6;
		public const int COLUMN_AVGBAR				= 7;

		public const int NUM_COLUMNS					= 8;

		public const int MAX_VALUE					= 10000;
		#endregion

		#region Vars

		/// <summary>
		/// The wrapped info node decides between timing mode and coverage mode (Coverage) for every
		/// member.
		/// </summary>
		private ProfilingInfoNode				_node;

		private ProfilingWatchNode				_parent;
		private ProfilingWatchModel				_model;

		/// <summary>
		/// Indexed by column 1 to 5 like _varname; index 0 stays unused, and both arrays stay null
		/// for coverage rows.
		/// </summary>
		private IOnlineVarRef[]					_ovr;
		string[]								_text;
		/// <summary>
		/// Holds a uint per column except avg count, which holds a double; avg time and var time
		/// are stored in hundredths.
		/// </summary>
		private object[]						_value;
		private int								_numVars;
		
		private static readonly Image			IMAGE_TIMING;
		private static readonly Image			IMAGE_COVERAGE;
		#endregion

		#region Constructors

		/// <summary>
		/// Loads the two row icons once and converts them to bitmaps shared by all rows.
		/// </summary>
		static ProfilingWatchNode()
		{
			System.Drawing.Icon icon;
			icon = Engine.ResourceManager.GetIcon(typeof(ProfilingWatchNode), "PELTELOR.ElreVia.TaskEditor.Resources.ProfilerTimingIcon.ico");
			IMAGE_TIMING = Bitmap.FromHicon(icon.Handle);			
					
			icon = Engine.ResourceManager.GetIcon(typeof(ProfilingWatchNode), "PELTELOR.ElreVia.TaskEditor.Resources.ProfilerCoverageIcon.ico"); 
			IMAGE_COVERAGE = Bitmap.FromHicon(icon.Handle);
		}

		private string _stCoverage = string.Empty;

		/// <summary>
		/// Variable suffixes indexed by column constant; its length of six fixes the sizes of
		/// _text, _value and _ovr.
		/// </summary>
		string[] _varname = new string[]
							{ "", // callee name
							"mintime",
							"maxtime",
							"avgtime",
							"vartime",
							"avgcount" };

		public ProfilingWatchNode(ProfilingInfoNode node, ProfilingWatchModel model)
		{
			_model = model;
			_node = node;
			_parent = null;
			_numVars = _varname.Length;

			_text = new string[_numVars];
			_text[0] = node.Name;

			// Only timing rows create watches; coverage rows rely on the info node's event
			// instead.
			if (!node.Coverage) // timing
			{
				_ovr = new IOnlineVarRef[ _numVars ];

				_value = new object[ _numVars ];

				
				// init with initial values
				for (int i = 1; i < _numVars; i++)
				{
					// Avg count must start as a double because the avg time and sort code cast it
					// to double.
					if (i == 5)	// avgcount
						_value[i] = (double)0.0;
					else
						_value[i] = (uint)0;
				}

				_value[0] = (uint)0;

				// A node named Foo, for example, gives the watch names "__PRF_Foo.mintime" to
				// "__PRF_Foo.avgcount".
				string stNode = String.Format("__PRF_{0}.", node.Name);
					
				// create watches to read out the new counter values (just callee elements)
				for (int i = 1; i < _numVars; i++) 
				{
					CreateWatch(stNode, i);
				}
			}
			else
			{
				_node.CoverageChanged += OnCoverageChanged;
			}
		}

		/// <summary>
		/// Column 0 never has a watch, so the loop starts at 1; entries are nulled so a second call
		/// does nothing.
		/// </summary>
		public void ReleaseWatches()
		{
			if (_ovr != null)
			{
				for (int i = 1; i < _numVars; i++)
				{
					if (_ovr[i] != null)
					{
						_ovr[i].Changed -= OnOvrChanged;
						_ovr[i].Release();
						_ovr[i] = null;
					}
				}
			}
		}

		private void CreateWatch(string stFBName, int nIndex)
		{
			IVarRef refPos = null;

			try 
			{
				// If the reference or the watch cannot be created, the exception is swallowed; the
				// column keeps its initial value and a null text, which GetValue shows as "???".
				refPos = LanguageModelMgr.GetVarReference(_model.AppGuid, stFBName + _varname[nIndex]);
				_ovr[nIndex] = OnlineMgr.CreateWatch(refPos);
				_ovr[nIndex].Changed += OnOvrChanged;
				// Calling the handler at once fills in the current value without waiting for the
				// first change event.
				OnOvrChanged(_ovr[nIndex]);
			}
			catch 
			{
				return;
			}
		}
		#endregion

		#region Private Notification handlers
		/// <summary>
		/// Stores the new count of unreached statements as text for the avg bar column and
		/// refreshes this row only.
		/// </summary>
		private void OnCoverageChanged(object sender, EventArgs e)
		{
			_stCoverage = _node.StatementsNotReached.ToString();
			_model.RaiseChanged(new TreeTableModelEventArgs(_parent, -1, this));
		}

		// Something changed with our timing info
		private void OnOvrChanged(IOnlineVarRef varRef)
		{
			if (_node.Coverage)  // else it is easier to check both cases then to handle specialized events
			{
				return;
			}

			// Set when this update raises a model maximum, so that every row's bars are rescaled.
			bool bMaxChanged = false;

			for (int i = 1; i < _numVars; i++)
			{
				if (varRef == _ovr[i])
				{
					// A watch that is not in the Ok state shows its state in angle brackets and
					// leaves the stored value as it was.
					if (varRef.State != VarRefState.Ok)
					{
						_text[i] = "<" + varRef.State.ToString() + ">";
						RaiseChanged(false);
						
						break;
					}

					try
					{
						switch (i)
						{
							case COLUMN_AVGCOUNT:
							{
								double dCount;
								if (varRef.Value is System.Single) 
								{
									dCount = (System.Single)(varRef.Value);
								}
								else
								{
									dCount = (double)(varRef.Value);
								}

								_value[i] = dCount;

								// Counts of at least one are rounded to whole numbers, 2.6 giving
								// "3"; fractions keep three decimals, 0.25 giving "0.250".
								if (dCount >= 1.0 || dCount == 0) // for display purposes
								{
									_text[i] = String.Format("{0}", System.Math.Round(dCount, 0));
								}
								else
								{
									_text[i] = String.Format("{0:F3}", dCount);
								}
							} break;

							case COLUMN_MINTIME:
							{
								uint lMin = (System.UInt32)(varRef.Value);

								// The largest uint is shown as "<max>" and stored as 0, so it
								// neither sorts high nor skews the bars.
								if (lMin == uint.MaxValue)
								{
									_value[i] = (uint)0;
									_text[i] = "<max>";
								}
								else 
								{
									_value[i] = lMin;
									_text[i] = lMin.ToString();
								}

							} break;


							case COLUMN_MAXTIME:
							{
								uint lMax = (System.UInt32)(varRef.Value);

								// The model's MaxTime only grows here; it is the divisor for every
								// row's min/max bar.
								if (lMax > _model.MaxTime)
								{
									_model.MaxTime = lMax;
									bMaxChanged = true;
								}

								_value[i] = lMax;
								_text[i] = lMax.ToString();

							} break;

							case COLUMN_AVGTIME:
							{
								double dAvg;

								if (varRef.Value is System.Single) 
								{
									dAvg = (System.Single)(varRef.Value);
								}
								else
								{
									dAvg = (double)(varRef.Value);
								}

								if (dAvg < 0.0)
								{
									_value[i] = (uint)0;
									_text[i] = "0";
								}
								else
								{
									// Kept in hundredths: 12.345 is stored as 1234 and shown as
									// "12.34".
									_value[i] = (uint)((dAvg * 100.0));
									_text[i] = (((uint)_value[i]) / 100.0).ToString();

									// Average time multiplied by call count, still in hundredths;
									// 1234 with a count of 2.0 gives 2468, compared with the
									// model's MaxAvgTime.
									uint idAvg = (uint)((uint)_value[i] * (double)_value[COLUMN_AVGCOUNT]);

									if (idAvg > _model.MaxAvgTime)
									{
										_model.MaxAvgTime = idAvg;
										bMaxChanged = true;
									}
								}
							} break;

							case COLUMN_VARTIME:
							{
								double dVariance;

								if (varRef.Value is System.Single) 
								{
									dVariance = (System.Single)(varRef.Value);
								}
								else
								{
									dVariance = (double)(varRef.Value);
								}

								if (dVariance < 0.0)
								{
									_value[i] = (uint)0;
									_text[i] = "0";
								}
								else
								{
									// The square root turns the variance into a standard deviation
									// before scaling: a variance of 4.0 becomes 2, stored as 200
									// and shown as "2".
									dVariance = System.Math.Sqrt(dVariance);

									_value[i] = (uint)((dVariance * 100.0));
									_text[i] = (((uint)_value[i]) / 100.0).ToString();
								}

							} break;

							default:
							{
								_text[i] = "<???>";
								_value[i] = (uint)0;
							} break;
						}

						// Any exception from a cast or conversion skips this notification, so the
						// row keeps its previous text and value.
						RaiseChanged(bMaxChanged);
					}
					catch
					{
					}
					
					// Each watch belongs to exactly one column, so the search ends at the first
					// match.
					break;
				}
			}
		}
		#endregion Private Notification handlers

		#region Private Members
		
		/// <summary>
		/// Refreshing everything is needed when a maximum changed, because the bars of every row
		/// are scaled by it.
		/// </summary>
		private void RaiseChanged(bool bRefreshAll)
		{
			if (bRefreshAll)
			{
				_model.RefreshAll();
			}
			else
			{
				_model.RaiseChanged(new TreeTableModelEventArgs(_parent, -1, this));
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
		/// Coverage rows return before any read of _value, which is null for them.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			if (nColumnIndex < 0 || nColumnIndex > NUM_COLUMNS)
			{
				throw new ArgumentOutOfRangeException("nColumnIndex");
			}

			if (nColumnIndex == COLUMN_ELEMENTNAME)
			{
				string stCalleeElementName = String.Empty;
				
				if (_text[0] != null)
				{
					stCalleeElementName = _text[nColumnIndex];
				}

				// Strips the ten-character prefix, so "CALLTASK__Main" is displayed as "Main".
				if (stCalleeElementName.StartsWith("CALLTASK__"))
				{
					stCalleeElementName = stCalleeElementName.Substring(10);
				}

				if (_node.Coverage)
				{
					return new IconLabelTreeTableViewCellData(IMAGE_COVERAGE, stCalleeElementName);
				}

				return new IconLabelTreeTableViewCellData(IMAGE_TIMING, stCalleeElementName);
			}
			else if(nColumnIndex == COLUMN_MINMAXBAR)
			{
				float fMinPercentage;
				ArrayList list = new ArrayList();

				if (_node.Coverage)
				{
					return "---";
				}
				
				// Returns three fractions of MaxTime in the order max, avg, min; MaxTime 200 with
				// max 100, avg 5000 (50.00) and min 20 gives 0.5, 0.25 and 0.1. With MaxTime 0 the
				// list is empty.
				if (_model.MaxTime > 0)
				{
					fMinPercentage = (float)(uint)_value[2] / _model.MaxTime;
					list.Add(fMinPercentage);

					// Avg time is stored in hundredths, so MaxTime is multiplied by 100 to match
					// its scale.
					fMinPercentage = ((float)(uint)_value[3]) / (_model.MaxTime * 100);
					list.Add(fMinPercentage);

					fMinPercentage = (float)(uint)_value[1] / _model.MaxTime;
					list.Add(fMinPercentage);
				}
		
				return list;
			}
			else if(nColumnIndex == COLUMN_AVGBAR)
			{
				double fMinPercentage;
				ArrayList list = new ArrayList();

				if (_node.Coverage)
				{
					return _stCoverage;
				}
				
				// One fraction: avg time times count over MaxAvgTime, both in hundredths; an empty
				// list while MaxAvgTime is 0.
				if (_model.MaxAvgTime > 0)
				{
					fMinPercentage = ((uint)_value[COLUMN_AVGTIME] * (double)_value[COLUMN_AVGCOUNT]) / _model.MaxAvgTime;
	
					list.Add(fMinPercentage);
				}

				return list;
			}
			else
			{
				// Columns 1 to 5 return the text set by OnOvrChanged; a null text falls through to
				// "---" for coverage rows and "???" for timing rows.
				if (_text[nColumnIndex] !=null)
				{
					return _text[nColumnIndex];
				}
			}
			
			if (_node.Coverage)
			{
				return "---";
			}

			return "???";
		}

		/// <summary>
		/// Coverage rows all sort as 0, which also keeps this method away from their null _value
		/// array.
		/// </summary>
		public uint GetSortValue(int nColumnIndex)
		{
			if (nColumnIndex < 0 || nColumnIndex > NUM_COLUMNS)
			{
				throw new ArgumentOutOfRangeException("nColumnIndex");
			}

			if (_node.Coverage)
			{
				return 0;
			}

			uint uiRetVal = 0;

			switch(nColumnIndex)
			{
				case COLUMN_MINMAXBAR:
				{
					uiRetVal = (uint)_value[COLUMN_MAXTIME];
				}
				break;

				case COLUMN_AVGBAR:
				{
					// Uses the same product as the avg bar, so this column sorts by bar length.
					uiRetVal = (uint)((uint)_value[COLUMN_AVGTIME] * (double)_value[COLUMN_AVGCOUNT]);
				}
				break;

				case COLUMN_AVGCOUNT:
				{
					uiRetVal = (uint)(double)_value[nColumnIndex];
				}
				break;

				default:
				{
					uiRetVal = (uint)_value[nColumnIndex];
				}
				break;
			}

			return uiRetVal;
		}

		/// <summary>
		/// Rows are read-only; IsEditable returns false for every column.
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("Cannot modify the cells of this node.");
		}

		/// <summary>
		/// Every row is a leaf, so the child-related members report no children or throw.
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
			throw new InvalidOperationException("No children available.");
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		/// <summary>
		/// _parent is only ever assigned null, so rows report no parent and change events carry a
		/// null parent.
		/// </summary>
		public ITreeTableNode Parent
		{
			get
			{
				return _parent;
			}
		}

		#endregion
		
		/// <summary>
		/// Used by the window to read the row's Name and ObjectGuid for enabling and opening the
		/// editor.
		/// </summary>
		public IProfilingInfoNode InfoNode
		{
			get
			{
				return _node;
			}
		}
	}
}
