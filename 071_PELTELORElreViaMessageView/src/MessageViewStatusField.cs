/*
 * Draws a status-bar field with the compiler error and warning counts and an icon for the
 * precompile result. GetCounters reads message storage each time it is called. Draw saves the
 * counts it paints into instance fields, and NeedsRedraw recounts and compares against those saved
 * values. The field width is measured once, on the first Draw, and reused after that. The tooltip
 * shows the precompile message with the lowest severity value. A double-click returns a command
 * that opens the message view and selects the compiler category.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.MessageView
{
	[TypeGuid("{667B60A8-A00F-4DD7-AF54-AF3B7582E3CF}")]
	public class MessageViewStatusField : IOwnerDrawnStatusField
	{
		#region Members
		private static readonly Guid GUID_COMPILERMESSAGECATEGORY = new Guid("{97F48D64-A2A3-4856-B640-75C046E37EA9}");
		private static readonly Guid GUID_PRECOMPILEMESSAGECATEGORY = new Guid("{217bc73e-759b-4a3c-bfa1-991c938a6541}");
		private static readonly Guid GUID_MESSAGEVIEWFACTORY = new Guid("{0EABD42C-7E07-400b-A13F-644ED86551BC}");
		/// <summary>
		/// Starting at -1, which no real count can equal, makes NeedsRedraw return true before the
		/// first Draw.
		/// </summary>
		private int _currentNumberOfErrors = -1;
		private int _currentNumberOfWarnings = -1;
		private Severity _currentPrecompileSeverity = Severity.None;
		/// <summary>
		/// -1 means not yet measured; Width reports 120 until Draw sets this.
		/// </summary>
		private int _width = -1;
		/// <summary>
		/// The icons are loaded once per type during static initialization, so the engine's
		/// resource manager must exist before this class is first used.
		/// </summary>
		private static readonly Icon s_errorIcon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(MessageViewStatusField), "PELTELOR.ElreVia.MessageView.Resources.Error.ico");
		private static readonly Icon s_warningIcon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(MessageViewStatusField), "PELTELOR.ElreVia.MessageView.Resources.Warning.ico");
		private static readonly Icon s_okIcon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(MessageViewStatusField), "PELTELOR.ElreVia.MessageView.Resources.OK.ico");
		/// <summary>
		/// Both category fields are filled lazily by CompilerMessageCategory and
		/// PrecompileMessageCategory below.
		/// </summary>
		private static IMessageCategory s_compilerMessageCategory;
		private static IMessageCategory s_precompileMessageCategory;
		#endregion

		#region IOwnerDrawnStatusField Members

		public void Draw(Graphics g, Rectangle rect)
		{
			// The out parameters write straight into the fields, which become the baseline that
			// NeedsRedraw compares against.
			GetCounters(out _currentNumberOfErrors, out _currentNumberOfWarnings, out _currentPrecompileSeverity);

			using (Font boldFond = new Font(SystemFonts.DialogFont, FontStyle.Bold))
			{
				String lastBuild = Strings.LastBuild;
				int lastBuildWidth = TextRenderer.MeasureText(lastBuild, SystemFonts.DialogFont).Width;

				string precompile = Strings.Precompile;
				int precompileWidth = TextRenderer.MeasureText(precompile, SystemFonts.DialogFont).Width;

				if (_width < 0)
				{
					// Five bold characters are reserved for each count, so the cached width does
					// not change as the counts grow or shrink.
					int maxWidth = TextRenderer.MeasureText("XXXXX", boldFond).Width;
					// The layout is label, 16px icon, count, 16px icon, count, 16px gap,
					// precompile label, 16px icon.
					_width = lastBuildWidth + 16 + maxWidth + 16 + maxWidth + 16 + precompileWidth + 16;
				}

				string errors = String.Format("{0}", _currentNumberOfErrors);
				int errorsWidth = TextRenderer.MeasureText(errors, _currentNumberOfErrors > 0 ? boldFond : SystemFonts.DialogFont).Width;

				string warnings = String.Format("{0}", _currentNumberOfWarnings);
				int warningsWidth = TextRenderer.MeasureText(warnings, _currentNumberOfWarnings > 0 ? boldFond : SystemFonts.DialogFont).Width;

				// The real width from the current counts is used only for centering, not for the
				// reported Width.
				int totalWidth = lastBuildWidth + 16 + errorsWidth + 16 + warningsWidth + 16 + precompileWidth + 16;
				// For example, a rect 200 wide with totalWidth 180 starts drawing at rect.Left +
				// 10.
				int x = rect.Left + (rect.Width - totalWidth) / 2;
				// The icons are 16px tall, so the row is vertically centered on 16 pixels.
				int y = rect.Top + (rect.Height - 16) / 2;
				TextRenderer.DrawText(g, lastBuild, SystemFonts.DialogFont, new Point(x, y), SystemColors.ControlText);
				x += lastBuildWidth;
				g.DrawIcon(s_errorIcon, x, y);
				x += 16;
				TextRenderer.DrawText(g, errors, _currentNumberOfErrors > 0 ? boldFond : SystemFonts.DialogFont, new Point(x, y), SystemColors.ControlText);
				x += errorsWidth;
				g.DrawIcon(s_warningIcon, x, y);
				x += 16;
				TextRenderer.DrawText(g, warnings, _currentNumberOfWarnings > 0 ? boldFond : SystemFonts.DialogFont, new Point(x, y), SystemColors.ControlText);
				x += warningsWidth;
				// A 16px gap with no icon separates the warning count from the precompile label,
				// matching the fourth 16 in the width formula.
				x += 16;
				TextRenderer.DrawText(g, precompile, SystemFonts.DialogFont, new Point(x, y), SystemColors.ControlText);
				x += precompileWidth;
				// None, and any severity other than error or warning, shows the OK icon.
				switch (_currentPrecompileSeverity)
				{
					case Severity.Fatal_Error:
					case Severity.Error:
						g.DrawIcon(s_errorIcon, x, y);
						break;
					case Severity.Warning:
						g.DrawIcon(s_warningIcon, x, y);
						break;
					default:
						g.DrawIcon(s_okIcon, x, y);
						break;
				}
			}
		}

		/// <summary>
		/// This only reads the counts. It does not update the saved fields, so it keeps returning
		/// true until Draw runs.
		/// </summary>
		public bool NeedsRedraw
		{
			get
			{
				int errors;
				int warnings;
				Severity precompileSeverity;
				GetCounters(out errors, out warnings, out precompileSeverity);

				return _currentNumberOfErrors != errors || _currentNumberOfWarnings != warnings || _currentPrecompileSeverity != precompileSeverity;
			}
		}


		public Color ForeColor
		{
			get { return SystemColors.Control; }
		}

		public Color BackColor
		{
			get { return SystemColors.ControlText; }
		}

		public int Width
		{
			get
			{
				// This is set on the first Draw and never reset.
				if (_width >= 0)
				{
					return _width;
				}
				else
				{
					return 120;
				}
			}
		}

		public bool Visible
		{
			get
			{
				return true;
			}
		} 
		#endregion

		#region IStatusField Members

		public ICommand DoubleClickCommand
		{
			get
			{
				// A new command instance is returned on every access.
				return new DoubleClickCommandImpl();
			}
		} 
		#endregion

		#region help functions
		private static IMessageCategory CompilerMessageCategory
		{
			get
			{
				// If CreateInstance returns null or something that is not an IMessageCategory, the
				// field stays null and creation is tried again on the next access.
				if (s_compilerMessageCategory == null)
				{
					s_compilerMessageCategory = ComponentManager.Singleton.CreateInstance(GUID_COMPILERMESSAGECATEGORY) as IMessageCategory;
				}
				return s_compilerMessageCategory;
			}
		}

		private static IMessageCategory PrecompileMessageCategory
		{
			get
			{
				if (s_precompileMessageCategory == null)
				{
					s_precompileMessageCategory = ComponentManager.Singleton.CreateInstance(GUID_PRECOMPILEMESSAGECATEGORY) as IMessageCategory;
				}
				return s_precompileMessageCategory;
			}
		}

		/// <summary>
		/// Error and Fatal_Error count as errors and Warning counts as a warning; other severities
		/// are ignored. The precompile result is the lowest numeric Severity among the precompile
		/// messages, or None if there are none.
		/// </summary>
		private static void GetCounters(out int errors, out int warnings, out Severity precompileSeverity)
		{
			errors = 0;
			warnings = 0;
			precompileSeverity = Severity.None;
			if (CompilerMessageCategory != null)
			{
				IMessage[] messages = SystemInstances.MessageStorage.GetMessages(CompilerMessageCategory);
				if (messages != null)
				{
					foreach (IMessage message in messages)
					{
						switch (message.Severity)
						{
							case Severity.Error:
							case Severity.Fatal_Error:
								errors++;
								break;
							case Severity.Warning:
								warnings++;
								break;
						}
					}
				}
			}
			if (PrecompileMessageCategory != null)
			{
				IMessage[] messages = SystemInstances.MessageStorage.GetMessages(PrecompileMessageCategory);
				if (messages != null)
				{
					foreach (IMessage message in messages)
					{
						// None doubles as "not set yet", so a message whose severity is None is
						// overwritten by the next message's severity.
						if (precompileSeverity == Severity.None)
						{
							precompileSeverity = message.Severity;
						}
						else
						{
							// we compare the numeric values of the severity
							precompileSeverity = (Severity)Math.Min((uint)message.Severity, (uint)precompileSeverity);
						}
					}
				}
			}
		}
		#endregion

		#region IHasToolTip Members
		/// <summary>
		/// The tooltip is a double-click hint, a blank line, the precompile header, and then either
		/// one message or "OK".
		/// </summary>
		public string ToolTipText
		{
			get
			{
				LStringBuilder toolTipText = new LStringBuilder();
				toolTipText.AppendLine(Strings.DoubleClickToActivateMessagesView);
				toolTipText.AppendLine();

				toolTipText.AppendLine(Strings.Precompile);
				IMessage messageToShow = null;
				if (PrecompileMessageCategory != null)
				{
					IMessage[] messages = SystemInstances.MessageStorage.GetMessages(PrecompileMessageCategory);
					if (messages != null)
					{
						foreach (IMessage message in messages)
						{
							if (messageToShow == null)
							{
								messageToShow = message;
							}
							else if (message.Severity < messageToShow.Severity)
							{
								messageToShow = message;
							}
						}
					}
				}
				if (messageToShow != null)
				{
					MessageItem item = new MessageItem(messageToShow);
					// The text comes from column 0's label, and columns 3 and 4 supply the object
					// and position strings.
					String message = (String)((IconLabelTreeTableViewCellData)item.GetValue(0)).Label;
					String objectColumn = (String)item.GetValue(3);
					String positionColumn = (String)item.GetValue(4);
					if (message.Length > 128)
					{
						// For example, a 200-character message becomes its first 128 characters
						// plus "...", which is 131 characters.
						message = message.Substring(0, 128) + "...";
					}
					// The location suffix is added only when both the object and the position text
					// are non-empty.
					if (objectColumn != String.Empty && positionColumn != String.Empty)
					{
						message = String.Format("{0} ({1}, {2})", message, objectColumn, positionColumn);
					}
					toolTipText.AppendLine(message);
				}
				else
				{
					toolTipText.AppendLine("OK");
				}

				return toolTipText.ToString();
			}
		}
		#endregion

		#region DoubleClickCommandImpl
		/// <summary>
		/// This is a hidden, argument-less command that opens the message view for the status
		/// field's double-click.
		/// </summary>
		[TypeGuid("{C68C34E5-E785-4A83-8C66-2D1EBC96B6E9}")]
		public class DoubleClickCommandImpl : IStandardCommand, IHasConditionalVisibility
		{
			private static readonly Guid GUID_VIEWCOMMANDCATEGORY = new Guid("{7550CC92-8A35-4635-A6A8-7B1882215928}");
			#region IStandardCommand Members

			public string[] CreateBatchArguments()
			{
				return new String[] { };
			}

			public void AddedToUI()
			{
			}

			public void RemovedFromUI()
			{
			}

			public Guid Category
			{
				get { return GUID_VIEWCOMMANDCATEGORY; }
			}

			public string Name
			{
				get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ShowMessageView"); }
			}

			public string Description
			{
				get { return String.Empty; }
			}

			public string ToolTipText
			{
				get { return String.Empty; }
			}

			public Icon SmallIcon
			{
				get { return null; }
			}

			public Icon LargeIcon
			{
				get { return null; }
			}

			public bool Enabled
			{
				get { return true; }
			}

			#endregion

			#region ICommand Members

			public bool IsVisible(bool bContextMenu)
			{
				// The command appears everywhere except in context menus.
				return !bContextMenu;
			}

			public string[] BatchCommand
			{
				get { return new String[] { }; }
			}

			/// <summary>
			/// The checks run in order: arguments must be non-null, there must be zero of them, and
			/// there must be a frame to open a view in.
			/// </summary>
			public void ExecuteBatch(string[] arguments)
			{
				if (arguments == null)
				{
					throw new ArgumentNullException("arguments");
				}

				if (arguments.Length > 0)
				{
					throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
				}

				if (SystemInstances.Engine.Frame == null)
				{
					throw new BatchInteractiveException(BatchCommand);
				}

				IView messageView;
				// Frames implementing IFrame9 get the three-argument OpenView, whose true argument
				// serves the activation noted below.
				if (SystemInstances.Engine.Frame is IFrame9)
				{
					// for IDE, it's better to activate the view, even for an already open view
					messageView = ((IFrame9)SystemInstances.Engine.Frame).OpenView(GUID_MESSAGEVIEWFACTORY, null, true);
				}
				else
				{
					messageView = SystemInstances.Engine.Frame.OpenView(GUID_MESSAGEVIEWFACTORY, null);
				}
				if (messageView != null)
				{
					// The view is made active only when OpenView returned a view.
					SystemInstances.Engine.Frame.ActiveView = messageView;
				}
				// select the appropriate category
				if (messageView is MessageView)
				{
					((MessageView)messageView).SelectCategory(CompilerMessageCategory);
				}
			}

			public bool Hidden
			{
				get { return true; }
			}
			#endregion
		}
		#endregion
	}
}
