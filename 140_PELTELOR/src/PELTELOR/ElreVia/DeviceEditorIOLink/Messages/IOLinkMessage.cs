/*
 * Posts IO-Link texts to the shared message storage and removes them again, all filed under a
 * single category object. The messages carry no project or object link: the handle is -1, the Guid
 * is empty, and position and length are 0.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Messages
{
	/// <summary>
	/// The IO-Link messages of the message view: PostMessage adds a text without a source location
	/// under the IO-Link category, Clear removes them all.
	/// </summary>
	public class IOLinkMessage : IMessage
	{
		private readonly string text;
		private readonly Severity severity;

		private IOLinkMessage(Severity severity, string text)
		{
			this.severity = severity;
			this.text = text;
		}

		public static void PostMessage(Severity severity, string text)
		{
			// Every message is stored under the same category, so Clear removes all of them at
			// once.
			SystemInstances.MessageStorage.AddMessage(IOLinkMessageCategory.Instance, new IOLinkMessage(severity, text));
		}

		public static void Clear()
		{
			SystemInstances.MessageStorage.ClearMessages(IOLinkMessageCategory.Instance);
		}

		public string Text { get { return text; } }
		public Severity Severity { get { return severity; } }
		/// <summary>
		/// -1, together with the empty Guid and zero position and length, marks the message as tied
		/// to no project object.
		/// </summary>
		public int ProjectHandle { get { return -1; } }
		public Guid ObjectGuid { get { return Guid.Empty; } }
		public long Position { get { return 0; } }
		public short Length { get { return 0; } }
	}

	[TypeGuid("{6F3A2C1B-0140-4D5E-9A8B-10C0DE140A11}")]
	public class IOLinkMessageCategory : IMessageCategory
	{
		private static IOLinkMessageCategory instance;

		public static IOLinkMessageCategory Instance
		{
			get
			{
				// Created on first access and reused afterwards, so AddMessage and ClearMessages
				// see the same category object.
				if (instance == null)
					instance = new IOLinkMessageCategory();
				return instance;
			}
		}

		public string Text { get { return "IO-Link"; } }
		public Icon Icon { get { return null; } }
	}
}
