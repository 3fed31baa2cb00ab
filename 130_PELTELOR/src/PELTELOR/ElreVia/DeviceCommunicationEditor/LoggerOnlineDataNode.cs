/*
 * Wraps one entry read online from a device logger as a read-only leaf row of the
 * OnlineLoggerModel tree table. It shows a severity icon, a timestamp formatted according to the
 * entry's TimeFormat, the description, and the component name. The description starts as the
 * entry's raw Info text and is replaced by the model's translation. If the component name is not
 * yet valid, that translation waits for the component's NameChanged event, and the model is then
 * told to redraw this row. It also declares the event data used to pass a batch of newly added
 * entries.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Online;
 using System.Drawing;
 using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// The model passed in is used for translation, the UTC display setting, and change
	/// notification.
	/// </summary>
	internal class LoggerOnlineDataNode : AbstractLoggerNode, ITreeTableNode, ILoggerPageDataNode
	{
		#region "members"
		private ComponentInfo	_component;
		private ILoggerEntries	_loggerEntry;
		private string	_stDescription;
		private OnlineLoggerModel	_model;
		#endregion "members"
		
		#region "constructors"
		public LoggerOnlineDataNode(OnlineLoggerModel model, ILoggerEntries loggerEntry, ComponentInfo componentInfo)
		{
			this._loggerEntry = loggerEntry;
			this._component = componentInfo;
			this._model = model;
			// The raw text is kept until a translation replaces it, so the row never has to show
			// an empty description.
			this._stDescription = this._loggerEntry.Info;

			// Translation needs a valid component name. If the name is not valid yet, the node
			// subscribes and translates later, inside OnComponentNameChanged.
			if (_component.IsNameValid==false)
			{
				_component.NameChanged += OnComponentNameChanged;
			}
			else
			{
				TranslateText();
			}
		}
		#endregion "constructors"

		#region "properties"
		public uint InfoID
		{
			get
			{
				return this._loggerEntry.InfoID;
			}
		}

		/// <summary>
		/// Maps severity to a lower-case word; any severity not listed, such as FatalError or Text,
		/// yields an empty string.
		/// </summary>
		public string Severity
		{
			get
			{
				string stSeverity = string.Empty;
				
				switch(this._loggerEntry.GetSeverity())
				{
					case LogSeverity.Information:
						stSeverity = "information";
					break;
					case LogSeverity.Warning:
						stSeverity = "warning";
					break;
					case LogSeverity.Error:
						stSeverity = "error";
					break;
					case LogSeverity.Exception:
						stSeverity = "exception";
					break;
					case LogSeverity.Debug:
						stSeverity = "debug";
					break;
				}
				return stSeverity;
			}
		}

		public DateTime TimeStamp
		{
			get
			{
				return this._loggerEntry.TimeStamp;
			}
		}

		/// <summary>
		/// Der Description-String nach dem eventuell noch eine Übersetzung mittels
		/// String-Tabelle passiert.
		/// </summary>
		public string Description
		{
			get
			{
				return this._stDescription;
			}
		}

		public ComponentInfo component
		{
			get
			{
				return this._component;
			}
		}

		#endregion "properties"

		/// <summary>
		/// Runs once. The handler unsubscribes first, then translates, then raises Changed with
		/// this node's index under the model's Sentinel so the view refreshes the description cell.
		/// </summary>
		private void OnComponentNameChanged(object sender, EventArgs e)
		{
			_component.NameChanged -= OnComponentNameChanged;
			TranslateText();
			_model.RaiseChanged( new TreeTableModelEventArgs(null, _model.Sentinel.GetIndex(this), this) );
		}

		#region ITreeTableNode Members

		public int ChildCount
		{
			get { return 0; }	
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			return null;
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public object GetValue(int nColumnIndex)
		{
			switch(nColumnIndex)
			{
				case 0:	// Image
				{
					Image	img = null;

					switch(this._loggerEntry.GetSeverity())
					{
						case LogSeverity.Information:
						{
							img = IMAGE_INFO;
						}
						break;

						case LogSeverity.Warning:
						{
							img = IMAGE_WARNING;
						}
						break;

						case LogSeverity.Error:
						{
							img = IMAGE_ERROR;
						}
						break;

						case LogSeverity.Exception:
						{
							img = IMAGE_EXCEPTION;
						}
						break;

						case LogSeverity.Debug:
						{
							img = IMAGE_DEBUG;
						}
						break;
						default:
							img = IMAGE_EMPTY;
							break;
					}

					return new IconLabelTreeTableViewCellData(img, string.Empty);
				}

				case 1:	// Zeitstempel
				{
					string	text = "";
	
					// Absolute formats show a calendar time, while the relative formats show the
					// raw tick with a unit, e.g. a tick of 1500 in MicroSeconds gives "1500 us".
					// Any other format leaves the cell empty.
					switch(_loggerEntry.TimeFormat)
					{
						case TimeFormat.Absolute:
						case TimeFormat.AbsoluteMsec:
						{
							DateTime operationData;
						    // The model's UTCTimeFormat setting decides whether the stored
						    // timestamp is shown as it is or converted to the local time zone
						    // first.
						    if (_model.UTCTimeFormat)
						    {
						        operationData = this._loggerEntry.TimeStamp;
						    }
						    else
						    {
						        operationData = System.TimeZone.CurrentTimeZone.ToLocalTime(this._loggerEntry.TimeStamp);
						    }

						    if(_loggerEntry.TimeFormat == TimeFormat.AbsoluteMsec)
							{
								// With milliseconds the time part looks like "14:05:09.123";
								// without them, as in the next branch, it is "14:05:09".
								text =  operationData.ToString("dd.MM.yyy HH:mm:ss.fff");
							}
							else
							{
								text =  operationData.ToString("dd.MM.yyy HH:mm:ss");
							}
						}
						break;

						case TimeFormat.NanoSeconds:
						{
							text = string.Format("{0}{1}", this._loggerEntry.TimestampTick," ns");
						}
						break;

						case TimeFormat.MicroSeconds:
						{
							text = string.Format("{0}{1}", this._loggerEntry.TimestampTick," us");
						}
						break;

						case TimeFormat.MilliSeconds:
						{
							text = string.Format("{0}{1}", this._loggerEntry.TimestampTick," ms");
						}
						break;
					}
					return text;
				}

				case 2:
				{
					string stReturn = "";
					// Returns an empty string instead of null, in case the translation left the
					// description null.
					if(this._stDescription != null)
					{
						stReturn = this._stDescription;
					}
					return stReturn;
				}

				case 3:
				{
					return this._component.Name;
				}
				default:
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		public bool HasChildren
		{
			get { return false; }
		}

		#endregion
		#region TreeTableNode

		public bool	IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get { return null; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
			// The row is read-only, so any attempt to set a value throws.
			throw new System.InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			// nicht sinnvoll
		}

		
		#endregion

		/// <summary>
		/// The model supplies the translated text for this node, and it replaces the raw Info text.
		/// </summary>
		private void TranslateText()
		{
			this._stDescription = _model.GetTranslatedString(this);
		}
	}
	#region EntriesAddedEventArgs
	/// <summary>
	/// Carries a batch of logger entries added in one step. It stores the list passed in and
	/// returns that same list.
	/// </summary>
	internal class EntriesAddedEventArgs : EventArgs
	{
		private System.Collections.Generic.List<ILoggerEntries> _entries;

		public EntriesAddedEventArgs(System.Collections.Generic.List<ILoggerEntries> entries)
		{
			this._entries = entries;
		}

		public System.Collections.Generic.List <ILoggerEntries> Entries { get { return _entries; } }
	}
	#endregion EntriesAddedEventArgs
}
