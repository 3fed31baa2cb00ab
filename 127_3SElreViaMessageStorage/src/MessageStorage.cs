using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.MessageStorage
{
	/// <summary>
	/// Message storage.
	/// </summary>
	[SystemInterface("PELTELOR.ElreVia.Core.Messages.IMessageStorage")]
	[TypeGuid("{F321F4AB-798E-45b7-9812-0739A4BE85CC}")]
	public class MessageStorage : IMessageStorage
	{
		/// <summary>
		/// Static, so every storage shares it. The reflection lookup then runs once per category
		/// object.
		/// </summary>
		private static LDictionary<IMessageCategory, System.Guid> s_messageCategoryGuids = new LDictionary<IMessageCategory, System.Guid>();
		private WeakMulticastDelegate _ehCategoryAdded;
		private WeakMulticastDelegate _ehMessagesCleared;
		private WeakMulticastDelegate _ehMessageAdded;
		private LList<IMessageCategory> _categories = new LList<IMessageCategory>();
		/// <summary>
		/// Keyed by the category's type GUID, not by the category object, so two category objects
		/// of the same type share one message list. Only the first of them is listed in
		/// _categories.
		/// </summary>
		private LDictionary<System.Guid, LList<IMessage>> _messages = new LDictionary<System.Guid, LList<IMessage>>();
		/// <summary>
		/// -1 means no primary project close is pending. Handles are treated as valid only when
		/// zero or greater.
		/// </summary>
		private int _nPrimaryProjectHandleToBeClosed = -1;
		
		/// <summary>
		/// Constructs a new message storage object.
		/// </summary>
		public MessageStorage()
		{
			IInstanceFactory iif = ComponentManager.Singleton.InstanceFactory;
			// The handler attaches now if the object manager already exists. Otherwise it attaches
			// when the object manager is created.
			if (iif.IsSystemInstanceAvailable(typeof(IObjectManager).FullName))
			{
				AttachToObjectMgr();
			}
			else
			{
				iif.SystemInstanceCreated += new System.EventHandler(OnSystemInstanceCreated);
			}
		}
		
		private void OnSystemInstanceCreated(object sender, System.EventArgs e)
		{
			if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName))
			{
				AttachToObjectMgr();
				// The handler unsubscribes only once the object manager exists. Instance creations
				// before that leave it attached.
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= new System.EventHandler(OnSystemInstanceCreated);
			}
		}
		
		private void AttachToObjectMgr()
		{
			SystemInstances.ObjectMgr.ProjectClosing += new ProjectClosingEventHandler(OnProjectClosing);
			SystemInstances.ObjectMgr.ProjectClosed += new ProjectClosedEventHandler(OnProjectClosed);
		}
		
		private void OnProjectClosing(object sender, ProjectClosingEventArgs e)
		{
			if (SystemInstances.Engine.Projects.PrimaryProject != null
				&& SystemInstances.Engine.Projects.PrimaryProject.Handle == e.ProjectHandle)
			{
				// Because message categories are deleted on primary project switch (if desired)
				// we have to wait until the marked primary project is closed! Because then we really
				// have a new primary project.
				_nPrimaryProjectHandleToBeClosed = e.ProjectHandle;
			}
		}
		
		/// <summary>
		/// Clearing waits until the marked project is actually closed, because only then does a new
		/// primary project exist.
		/// </summary>
		private void OnProjectClosed(object sender, ProjectClosedEventArgs e)
		{
			if (_nPrimaryProjectHandleToBeClosed >= 0)
			{
				foreach (IMessageCategory messageCategory in _categories)
				{
					IMessageCategory2 messageCategory2 = messageCategory as IMessageCategory2;
					
					// Categories that do not implement IMessageCategory2 clear all messages
					// with a primary project switch. Others have to return true when asked.
					if (messageCategory2 == null || messageCategory2.DeleteOnPrimaryProjectSwitch)
					{
						ClearMessages(messageCategory);
					}
				}
				
				// Reset, so closing a later non-primary project leaves the messages alone.
				_nPrimaryProjectHandleToBeClosed = -1;
			}
		}
		
		#region IMessageStorage Members

		/// <summary>
		/// gets all available message categories
		/// </summary>
		public IMessageCategory[] Categories
		{
			get
			{
				// Returns a copy, so callers cannot change the internal list.
				return _categories.ToArray();
			}
		}

		/// <summary>
		/// gets the messages of a category
		/// </summary>
		/// <param name="category">message category</param>
		/// <param name="severity">message severity used as filter</param>
		/// <returns>list of messages</returns>
		public IMessage[] GetMessages(IMessageCategory category, Severity severity)
		{
			System.Guid id = GetMessageCategoryGuid(category);
			if (_messages.ContainsKey(id))
			{
				LList<IMessage> messages = _messages[id] as LList<IMessage>;
				LList<IMessage> filteredMessages = new LList<IMessage>();
				
				foreach (IMessage message in messages)
				{
					// Severity is a bit mask, and a message passes if any of its bits overlap the
					// filter. For example, a filter of Error|Warning keeps an Error message.
					if ((message.Severity & severity) != 0)
						filteredMessages.Add(message);
				}
				
				return filteredMessages.ToArray();
			}
		
			// A category that never received a message gives null. A cleared category gives an
			// empty array.
			return null;
		}

		/// <summary>
		/// gets the messages of a category
		/// </summary>
		/// <param name="category">message category</param>
		/// <returns>list of messages</returns>
		public IMessage[] GetMessages(IMessageCategory category)
		{
			// All bits set, so every severity passes the filter.
			return GetMessages(category, (Severity)~0);
		}

		/// <summary>
		/// Clears all messages of a category
		/// </summary>
		/// <param name="category">message category</param>
		public void ClearMessages(IMessageCategory category)
		{
			System.Guid id = GetMessageCategoryGuid(category);
			if (_messages.ContainsKey(id))
			{
				// The category stays registered after clearing, so the next AddMessage does not
				// fire CategoryAdded again.
				_messages[id].Clear();
				FireMessagesCleared(category);
			}
		}

		/// <summary>
		/// Adds a new message.
		/// Added category must have TypeGuid custom attribute.
		/// </summary>
		/// <param name="category">category that message belongs to</param>
		/// <param name="message">message</param>
		public void AddMessage(IMessageCategory category, IMessage message)
		{
			if (message == null)
				throw new System.ArgumentNullException("message");
			
			System.Guid id = GetMessageCategoryGuid(category);
			// The first message of a category registers it. CategoryAdded fires before
			// MessageAdded.
			if (!_messages.ContainsKey(id))
			{
				_messages[id] = new LList<IMessage>();
				_categories.Add(category);
				FireCategoryAdded(category);
			}
			
			LList<IMessage> ms = _messages[id] as LList<IMessage>;
			Debug.Assert(ms != null);
			ms.Add(message);
			FireMessageAdded(category, message);
		}

		private static System.Guid GetMessageCategoryGuid(IMessageCategory category)
		{
			if (category == null)
				throw new System.ArgumentNullException("category");

			System.Guid ret;
			
			if (s_messageCategoryGuids.TryGetValue(category, out ret))
				return ret;
				
			// With inherit set to false, the attribute must sit on the concrete category class
			// itself. An attribute on a base class is not found.
			object[] attribs = category.GetType().GetCustomAttributes(typeof(TypeGuidAttribute), false);
			if (attribs == null || attribs.Length < 1)
				throw new System.ArgumentException("Message category does not have a type GUID.");
			
			ret = ((TypeGuidAttribute)attribs[0]).Guid;
			s_messageCategoryGuids[category] = ret;
			
			return ret;
		}
		
		private void FireCategoryAdded(IMessageCategory category)
		{
			if (_ehCategoryAdded != null)
				_ehCategoryAdded.Invoke(new object[] { category });
		}

		private void FireMessagesCleared(IMessageCategory category)
		{
			if (_ehMessagesCleared != null)
				_ehMessagesCleared.Invoke(new object[] { category });
		}
		
		private void FireMessageAdded(IMessageCategory category, IMessage message)
		{
			if (_ehMessageAdded != null)
				_ehMessageAdded.Invoke(new object[] { category, message });
		}
		
		/// <summary>
		/// Event that is fired when a new message category was added to storage.
		/// </summary>
		public event MessageCategoryEventHandler CategoryAdded
		{
			add { _ehCategoryAdded = WeakMulticastDelegate.CombineUnique(_ehCategoryAdded, value); }
			remove { _ehCategoryAdded = WeakMulticastDelegate.Remove(_ehCategoryAdded, value); }
		}

		/// <summary>
		/// Event that is fired when all messages of a category are cleared.
		/// </summary>
		public event MessageCategoryEventHandler MessagesCleared
		{
			add { _ehMessagesCleared = WeakMulticastDelegate.CombineUnique(_ehMessagesCleared, value); }
			remove { _ehMessagesCleared = WeakMulticastDelegate.Remove(_ehMessagesCleared, value); }
		}

		/// <summary>
		/// Event that is fired when a message was added.
		/// </summary>
		public event MessageEventHandler MessageAdded
		{
			add { _ehMessageAdded = WeakMulticastDelegate.CombineUnique(_ehMessageAdded, value); }
			remove { _ehMessageAdded = WeakMulticastDelegate.Remove(_ehMessageAdded, value); }
		}
		
		#endregion
	}
}
