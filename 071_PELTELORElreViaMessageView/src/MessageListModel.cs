/*
 * Builds the five-column model behind the message list and keeps it in step with the global
 * message storage for one active category. Storage events arrive in OnMessageAdded: messages of
 * the precompile category only update a single most-severe item, messages of another category
 * switch the view through SelectCategory, which reloads from storage, and messages of the active
 * category wait in a queue until ProcessMessageQueue adds them in one batch. The error, warning
 * and message counters count every loaded message, including ones hidden by the visibility flags.
 * Project and object name caches are static, shared by all instances, and emptied on rename, path
 * change and primary project switch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;

using ProjectAttributes=PELTELOR.ElreVia.Core.ProjectAttributes;

namespace PELTELOR.ElreVia.MessageView
{
	internal class MessageListModel : AbstractTreeTableModel
	{
		/// <summary>
		/// A cache to map project handles to project names,
		/// because it is rather time-consuming to retrieve the name. 
		/// </summary>
		private static Dictionary<int, string> s_projectNames = new Dictionary<int, string>();

		/// <summary>
		/// A cache to map object guids to object names,
		/// because it is rather time-consuming to retrieve the name.
		/// </summary>
		private static Dictionary<System.Guid, string> s_objectNames = new Dictionary<System.Guid, string>();

		/// <summary>
		/// Type GUID that marks the precompile category; OnMessagesCleared and
		/// IsPrecompileMessageCategory compare category type GUIDs against it.
		/// </summary>
		private static readonly Guid GUID_PRECOMPILEMESSAGECATEGORY = new Guid("{217bc73e-759b-4a3c-bfa1-991c938a6541}");

		private IMessageCategory _category = null;	// currently active message category

		/// <summary>
		/// Fatal messages count as errors; hidden messages are counted too.
		/// </summary>
		private int _nErrorCount = 0;
		private int _nWarningCount = 0;
		private int _nMessageCount = 0;

		/// <summary>
		/// Read only when a message is added, so changing a flag leaves existing rows as they are
		/// until SelectCategory rebuilds the list with the new flags.
		/// </summary>
		private bool _bErrorsVisible = true;
		private bool _bWarningsVisible = true;
		private bool _bMessagesVisible = true;

		/// <summary>
		/// Messages of the active category awaiting ProcessMessageQueue; emptied whenever the rows
		/// are rebuilt or cleared, so queued messages of a former category are never added.
		/// </summary>
		private Queue _messageQueue = new Queue();
		/// <summary>
		/// Holds the most severe precompile message since that category was last cleared; it is
		/// never added as a row.
		/// </summary>
		private MessageItem _precompileMessageItem = null;

		/// <summary>
		/// Set on the first successful GUID match in IsPrecompileMessageCategory and shared by all
		/// instances.
		/// </summary>
		private static IMessageCategory s_precompileMessageCategory = null;

		public MessageListModel()
		{
			// Column order: description with icon, an unnamed details-button column, then project,
			// object and position.
			this.UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Column_Description"), HorizontalAlignment.Left, MessageItemRendererWithIcon.Singleton, IconTextBoxTreeTableViewEditor.TextBox, false);
			this.UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, MessageItemDetailsRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);
			this.UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Column_Project"), HorizontalAlignment.Left, MessageItemRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);
			this.UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Column_Object"), HorizontalAlignment.Left, MessageItemRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);
			this.UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Column_Position"), HorizontalAlignment.Left, MessageItemRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);
			SystemInstances.MessageStorage.MessageAdded   += new MessageEventHandler(this.OnMessageAdded);
			SystemInstances.MessageStorage.MessagesCleared += new MessageCategoryEventHandler(this.OnMessagesCleared);
			SystemInstances.ObjectMgr.ObjectRenamed += new ObjectRenamedEventHandler(OnObjectRenamed);
			SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PELTELOR.ElreVia.Core.PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
		}

		public IMessageCategory Category
		{
			get
			{
				return _category;
			}
		}

		public int ErrorCount  { get { return _nErrorCount; } }
		public int WarningCount { get { return _nWarningCount; } }
		public int MessageCount	{ get { return _nMessageCount; } }

		/// <summary>
		/// The setter only stores the flag; no rows are hidden or shown by it.
		/// </summary>
		public bool ErrorsVisible
		{
			get { return _bErrorsVisible; }
			set { _bErrorsVisible = value; }
		}

		public bool WarningsVisible
		{
			get { return _bWarningsVisible; }
			set { _bWarningsVisible = value; }
		}

		public bool MessagesVisible
		{
			get { return _bMessagesVisible; }
			set { _bMessagesVisible = value; }
		}

		public MessageItem PrecompileMessageItem
		{
			get
			{
				return _precompileMessageItem;
			}
		}

		/// <summary>
		/// Drains the queue in arrival order. MessagesAdded fires once per batch, from the finally
		/// block, so it is raised even if adding throws; an empty queue raises no events at all.
		/// </summary>
		public void ProcessMessageQueue()
		{
			if (_messageQueue.Count > 0)
			{
				bool messageWithCountableSeverityHasBeenAdded = false;

				try
				{
					OnBeginLengthyOperation(EventArgs.Empty);
					while (_messageQueue.Count > 0)
					{
						IMessage message = (IMessage)_messageQueue.Dequeue();
						AddMessageItem(message);
						// Only Fatal, Error, Warning and Message severities set the flag; other
						// severities are added as rows but not counted.
						if (UpdateCounters(message))
						{
							messageWithCountableSeverityHasBeenAdded = true;
						}
					}
				}
				finally
				{
					OnMessagesAdded(new MessagesAddedEventArgs(messageWithCountableSeverityHasBeenAdded));
					OnEndLengthyOperation(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Rebuilds rows and counters from storage for the given category; a null category, or null
		/// from GetMessages, leaves an empty list with zero counts. The queue is dropped first
		/// because it belongs to the previous category.
		/// </summary>
		public void SelectCategory(IMessageCategory category)
		{
			try
			{
				OnBeginLengthyOperation(EventArgs.Empty);

				_messageQueue.Clear();
				this.UnderlyingModel.ClearRootNodes();

				_nErrorCount = 0;
				_nWarningCount = 0;
				_nMessageCount = 0;

				if (category != null)
				{
					IMessage[] messages = SystemInstances.MessageStorage.GetMessages(category);
					if (messages != null)
					{
						foreach (IMessage message in messages)
						{
							AddMessageItem(message);
							UpdateCounters(message);
						}
					}
				}

				RemoveMarks(_category);
			
				_category = category;

				// Raised after _category is replaced, so listeners reading Category see the new
				// one.
				OnCategoryChanged(EventArgs.Empty);
			}
			finally
			{
				OnEndLengthyOperation(EventArgs.Empty);
			}
		}

		#region Privates

		private void AddMessageItem(IMessage message)
		{
			Debug.Assert(message != null);

			bool bShowMessage;
			// Fatal and any unlisted severity fall to the default and are always shown.
			switch (message.Severity)
			{
			case PELTELOR.ElreVia.Core.Messages.Severity.Error:
				bShowMessage = _bErrorsVisible;
				break;
			case PELTELOR.ElreVia.Core.Messages.Severity.Warning:
				bShowMessage = _bWarningsVisible;
				break;
			case PELTELOR.ElreVia.Core.Messages.Severity.Message:
				bShowMessage = _bMessagesVisible;
				break;
			default:
				bShowMessage = true;
				break;
			}

			if (bShowMessage)
			{
				MessageItem messageItem = new MessageItem(message);
				this.UnderlyingModel.AddRootNode(messageItem);
			}
		}

		/// <summary>
		/// Returns whether a counter moved: an Error adds one to _nErrorCount and returns true,
		/// while an unlisted severity changes nothing and returns false.
		/// </summary>
		private bool UpdateCounters(IMessage message)
		{
			Debug.Assert(message != null);

			switch (message.Severity)
			{
				case PELTELOR.ElreVia.Core.Messages.Severity.Fatal:
				case PELTELOR.ElreVia.Core.Messages.Severity.Error:
					_nErrorCount++;
					return true;

				case PELTELOR.ElreVia.Core.Messages.Severity.Warning:
					_nWarningCount++;
					return true;

				case PELTELOR.ElreVia.Core.Messages.Severity.Message:
					_nMessageCount++;
					return true;
			}

			return false;
		}

		#endregion

		#region ToString

		/// <summary>
		/// Returns the message list as string.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Appends each child of the Sentinel in order with no separator; the cast expects
			// every child to be a MessageItem.
			for (int i = 0; i < this.Sentinel.ChildCount; i++)
			{
				MessageItem mi = (MessageItem)this.Sentinel.GetChild(i);
				sb.Append(mi.ToString());
			}
			return sb.ToString();
		}

		#endregion

		#region Event Listeners

		/// <summary>
		/// A precompile message replaces the held item only when strictly more severe: with a
		/// Warning (2) held, an Error (3) replaces it, while another Warning keeps the first.
		/// </summary>
		private void OnMessageAdded(IMessageCategory category, IMessage message)
		{
			if (IsPrecompileMessageCategory(category))
			{
				if (GetSeverityLevel(message) > GetSeverityLevel(_precompileMessageItem))
				{
					_precompileMessageItem = new MessageItem(message);
				}
			}
			else
			{
				if (!AreMessageCategoriesEqual(_category, category))
				{
					SelectCategory(category);
				}
				else
				{
					_messageQueue.Enqueue(message);
				}
			}
		}

		/// <summary>
		/// A null item ranks 0, so any ranked message beats an empty slot.
		/// </summary>
		private static int GetSeverityLevel(MessageItem messageItem)
		{
			if (messageItem == null)
			{
				return 0;
			}
			return GetSeverityLevel(messageItem.Message);
		}

		private static int GetSeverityLevel(IMessage message)
		{
			if (message == null)
			{
				return 0;
			}

			// Ranks Fatal 4, Error 3, Warning 2, Message 1; unlisted severities rank 0 and never
			// replace the held precompile item.
			switch (message.Severity)
			{
				case PELTELOR.ElreVia.Core.Messages.Severity.Fatal:
					return 4;
				case PELTELOR.ElreVia.Core.Messages.Severity.Error:
					return 3;
				case PELTELOR.ElreVia.Core.Messages.Severity.Warning:
					return 2;
				case PELTELOR.ElreVia.Core.Messages.Severity.Message:
					return 1;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Handler for storage clears, separate from the overload below that raises this model's
		/// MessagesCleared event. Clears of categories other than precompile and the active one are
		/// ignored.
		/// </summary>
		private void OnMessagesCleared(IMessageCategory category)
		{
			if (TypeGuidAttribute.FromObject(category).Guid == GUID_PRECOMPILEMESSAGECATEGORY)
			{
				_precompileMessageItem = null;
			}
			else if (AreMessageCategoriesEqual(category, _category))
			{
				try
				{
					OnBeginLengthyOperation(EventArgs.Empty);

					_messageQueue.Clear();
					this.UnderlyingModel.ClearRootNodes();
				
					// Raised before the counters are reset, so listeners reading the counts at
					// this point still see the old values.
					OnMessagesCleared(EventArgs.Empty);

					RemoveMarks(_category);

					_nErrorCount = 0;
					_nWarningCount = 0;
					_nMessageCount = 0;
				}
				finally
				{
					OnEndLengthyOperation(EventArgs.Empty);
				}
			}
		}

		private static void OnObjectRenamed(object sender, ObjectRenamedEventArgs e)
		{
			// Evicts only the renamed object; the next GetObjectName call fetches the new name.
			s_objectNames.Remove(e.ObjectGuid);
		}

		/// <summary>
		/// Primary project switched.
		/// </summary>
		private static void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			//We cannot update the current view here, because at this time the project monitor 
			//isn't updated and still points to the old project. Thus we will get wrong data while
			//accessing the objects. Let's do it the other way round: Re-create our caches when
			//our cache entries are requested.
			s_projectNames.Clear();
			s_objectNames.Clear();

			// Moves the PathChanged subscription from the old primary project to the new one, so
			// path changes of the current primary project evict its cached name.
			if (oldProject != null)
			{
				oldProject.PathChanged -= new ProjectChangedEventHandler(OnPathChanged);
			}

			if (newProject != null)
			{
				newProject.PathChanged += new ProjectChangedEventHandler(OnPathChanged);
			}
		}

		private static void OnPathChanged(IProject project)
		{
			// A non-library project's display name comes from its file path, so a path change
			// makes the cached name stale.
			s_projectNames.Remove(project.Handle);
		}

		#endregion

		#region Events

		protected virtual void OnMessagesAdded(MessagesAddedEventArgs e)
		{
			if (this.MessagesAdded != null)
			{
				this.MessagesAdded(this, e);
			}
		}

		protected virtual void OnMessagesCleared(EventArgs e)
		{
			if (this.MessagesCleared != null)
			{
				this.MessagesCleared(this, e);
			}
		}

		/// <summary>
		/// BeginLengthyOperation and EndLengthyOperation come in pairs around each bulk change in
		/// this class, the end always raised from a finally block.
		/// </summary>
		protected virtual void OnBeginLengthyOperation(EventArgs e)
		{
			if (this.BeginLengthyOperation != null)
			{
				this.BeginLengthyOperation(this, e);
			}
		}

		protected virtual void OnEndLengthyOperation(EventArgs e)
		{
			if (this.EndLengthyOperation != null)
			{
				this.EndLengthyOperation(this, e);
			}
		}

		protected virtual void OnCategoryChanged(EventArgs e)
		{
			if (this.CategoryChanged != null)
			{
				this.CategoryChanged(this, e);
			}
		}

		public event EventHandler<MessagesAddedEventArgs> MessagesAdded;
		public event EventHandler MessagesCleared;
		public event EventHandler BeginLengthyOperation;
		public event EventHandler EndLengthyOperation;
		public event EventHandler CategoryChanged;

		#endregion

		#region Helper Functions

		private static void AddMarks(IMessage message, IMessageCategory category)
		{
		}

		private static void RemoveMarks(IMessageCategory category)
		{
		}

		/// <summary>
		/// Return true, if they are equal. Null is allowed.
		/// </summary>
		private static bool AreMessageCategoriesEqual(IMessageCategory category1, IMessageCategory category2)
		{
			// Two nulls are equal, exactly one null is not, and distinct instances are equal when
			// their type GUIDs match.
			if (category1 == null && category2 == null)
			{
				return true;
			}
			if (object.ReferenceEquals(category1, category2))
			{
				return true;
			}
			if (category1 != null && category2 != null)
			{
				if (TypeGuidAttribute.FromObject(category1).Guid == TypeGuidAttribute.FromObject(category2).Guid)
				{
					return true;
				}
			}
			return false;
		}

		internal static bool IsPrecompileMessageCategory(IMessageCategory category)
		{
			if (category == null)
			{
				return false;
			}

			// Once cached, only the same instance is recognised; a different instance of the
			// precompile type then returns false.
			if (s_precompileMessageCategory != null)
			{
				return object.ReferenceEquals(category, s_precompileMessageCategory);
			}

			if (TypeGuidAttribute.FromObject(category).Guid == GUID_PRECOMPILEMESSAGECATEGORY)
			{
				s_precompileMessageCategory = category;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Only null means a cache miss, so a cached empty string is returned as is. Library
		/// projects with a non-empty Id are named by that Id, others by the file name without
		/// extension, so a path ending in Plant.project gives Plant. Unknown handles and failed
		/// lookups cache an empty string, which is not retried until the cache is cleared.
		/// </summary>
		internal static string GetProjectName(int nProjectHandle)
		{
			string name = null;
			MessageListModel.s_projectNames.TryGetValue(nProjectHandle, out name);
			if (name != null)
			{
				return name;
			}

			try
			{
				IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(nProjectHandle);
				if (project == null)
				{
					name = string.Empty;
				}
				else if (project.HasAttribute(ProjectAttributes.Library) && !string.IsNullOrEmpty(project.Id))
				{
					name = project.Id;
				}
				else
				{
					name = Path.GetFileNameWithoutExtension(project.Path);
				}
			}
			catch
			{
				name = string.Empty;
			}

			MessageListModel.s_projectNames[nProjectHandle] = name;
			return name;
		}

		/// <summary>
		/// Cached by object GUID alone, so the project handle only matters on the first lookup; a
		/// negative handle, a missing object or a thrown exception caches an empty name.
		/// </summary>
		internal static string GetObjectName(int nProjectHandle, System.Guid objectGuid)
		{
			string name = null;
			s_objectNames.TryGetValue(objectGuid, out name);
			if (name != null)
			{
				return name;
			}

			try
			{
				if (nProjectHandle >= 0 && SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
				{
					name = SystemInstances.ObjectMgr.GetFullName(nProjectHandle, objectGuid);
				}
				else
				{
					name = string.Empty;
				}
			}
			catch
			{
				name = string.Empty;
			}

			MessageListModel.s_objectNames[objectGuid] = name;
			return name;
		}

		#endregion
	}
}
