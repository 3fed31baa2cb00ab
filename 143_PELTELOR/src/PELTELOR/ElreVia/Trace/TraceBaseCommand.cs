/*
 * Shared base for the trace editor commands. It stores the name, description, expected argument
 * count and icons each subclass passes in, and answers the common ICommand members from them.
 * Execution goes through ExecuteBatch, which checks the argument count before calling the
 * subclass's DoExecuteBatch. ActiveTrace gives subclasses the editor in front, and LoadIcon
 * fetches icons from the engine's resource manager under the Trace resource prefix.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.Controls;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Online;

using PELTELOR.ElreVia.Utilities;


using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.Trace 
{
	public abstract class TraceBaseCommand
	{
		string m_stName;
		string m_stDesc;
		/// <summary>
		/// Exact number of batch arguments this command takes; ExecuteBatch and
		/// CreateBatchArguments both check against it.
		/// </summary>
		int m_nArgs;
		Icon m_icoSmall;
		Icon m_icoLarge;
		
		public TraceBaseCommand( string stName, string stDesc, int nArgs, Icon icoSmall, Icon icoLarge )
		{
			m_stName = stName;
			m_stDesc = stDesc;
			m_nArgs = nArgs;
			m_icoSmall = icoSmall;
			m_icoLarge = icoLarge;
		}

		#region ICommand		

		public void AddedToUI()
		{ }

		public void RemovedFromUI()
		{ }

		public Guid Category
		{
			get { return TraceCommandCategory.TypeGuid; }
		}

		public string Name
		{
			get { return m_stName; }
		}

		public string Description
		{
			get { return m_stDesc; }
		}

		/// <summary>
		/// The tooltip reuses the description text.
		/// </summary>
		public string ToolTipText
		{
			get { return m_stDesc; }
		}
	
		public virtual Icon SmallIcon
		{
			get { return m_icoSmall; }
		}
		
		public virtual Icon LargeIcon
		{
			get { return m_icoLarge; }
		}

		/// <summary>
		/// Empty by default; LoadTrace and SaveTrace override it with their batch names, which also
		/// appear in the argument-count exceptions.
		/// </summary>
		public virtual string[] BatchCommand
		{
			get { return new string[0]; }
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
			{
				throw new ArgumentNullException("arguments");
			}
			// The count must match exactly: with nArgs 1, zero arguments throw the too-few
			// exception and two throw the too-many one.
			if(arguments.Length < m_nArgs)
			{
				throw new BatchTooFewArgumentsException(this.BatchCommand, arguments.Length, m_nArgs);
			}
			else if(arguments.Length > m_nArgs)
			{
				throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, m_nArgs);
			}
			
			// skip us dialog may is be opened urs dialog is invisible
			if (SystemInstances.Engine.Frame != null)
				DoExecuteBatch(arguments);
		}

		public string[] CreateBatchArguments()
		{
			string[] commandArguments = DoCreateBatchArguments();
			// Only an assertion guards the count here; the throwing check is in ExecuteBatch.
			System.Diagnostics.Trace.Assert(commandArguments.Length == m_nArgs);
			return commandArguments;
		}
		#endregion		

		protected abstract void DoExecuteBatch(string[] arguments);

		protected virtual string[] DoCreateBatchArguments()
		{
			return new string[0];
		}

		public static Icon LoadIcon(string stIconName)
		{
			string stResourceManagerPrefix = "PELTELOR.ElreVia.Trace.Resources.";
			IResourceManager rmIcons = SystemInstances.Engine.ResourceManager;
			Icon icon = rmIcons.GetIcon(typeof(TraceBaseCommand), stResourceManagerPrefix + stIconName);
			return icon;
		}
		
		/// <summary>
		/// Null when there is no frame or the view in front is not a trace editor, which is why
		/// every command checks the result.
		/// </summary>
		public static ITraceEditor ActiveTrace
		{
			get
			{
				IFrame frame = SystemInstances.Engine.Frame;
				if (frame != null)
				{
					return frame.EditorViewInFront as ITraceEditor;
				}
				return null;
			}
		}
	}
}
