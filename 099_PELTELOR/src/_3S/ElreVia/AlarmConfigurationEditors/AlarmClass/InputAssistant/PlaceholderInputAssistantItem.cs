using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.InputAssistant
{
	/// <summary>
	/// Provides memeber info about a placeholder beeing an item in an input assistant category.
	/// </summary>
	internal sealed class PlaceholderInputAssistantItem : IInputAssistantItem2
	{
		/// <summary>
		/// Both values are kept as passed. The placeholder text also serves as Name and
		/// QualifiedName.
		/// </summary>
		private string _stPlaceholder;
		private string _stHtmlDocumentation;


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="stPlaceholder">
		/// The placeholder.
		/// </param>
		/// <param name="stHtmlDocumentation">
		/// The HTML to be used as documentation of the placeholder.
		/// </param>
		internal PlaceholderInputAssistantItem(string stPlaceholder, string stHtmlDocumentation)
		{
			_stPlaceholder = stPlaceholder;
			_stHtmlDocumentation = stHtmlDocumentation;
		} // PlaceholderInputAssistantItem()
		
		/// <summary>
		/// Gets the icon of the member.
		/// </summary>
		/// <returns>
		/// The icon to be displayed in the input assistant.
		/// </returns>
		public Icon Icon
		{
			get
			{
				// The icon is fetched from the resource manager on every access, relative to this
				// type's assembly; nothing is cached in this class.
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources.Placeholder.ico");
			}
		} // Icon
		
		/// <summary>
		/// Gets the name of the placeholder.
		/// </summary>
		/// <value>
		/// The name of the placeholder.
		/// </value>
		public string Name
		{
			get
			{
				return _stPlaceholder;
			} // get
		} // Name
		
		/// <summary>
		/// Gets the qualified name of the member.
		/// </summary>
		/// <returns>
		/// The qualified name of the member.
		/// </returns>
		public string QualifiedName
		{
			get
			{
				// A placeholder has no qualification, so its qualified name equals its plain name.
				return Name;
			}
		} // QualifiedName
				
		/// <summary>
		/// Gets the type of the member.
		/// </summary>
		/// <value>
		/// Always <b>null</b>.
		/// </value>
		public string Type
		{
			get
			{
				return null;
			} // Type
		} // Type
		
		/// <summary>
		/// Gets the HTML documentation of the member.
		/// </summary>
		/// <returns>
		/// The HTML documentation of the member.
		/// </returns>
		public string HtmlDocumentation
		{
			get
			{
				return _stHtmlDocumentation;
			}
		} // HtmlDocumentation
		
		/// <summary>
		/// Gets or sets if the input assistant element can be selected.
		/// </summary>
		/// <value>Is always <b>true</b>.</value>
		public bool Selectable
		{
			get
			{
				return true;
			} // get
			// The setter ignores the value, so the item stays selectable whatever a caller
			// assigns.
			set
			{
				// Intentionally left blank
			} // set
		} // Selectable
		
		/// <summary>
		/// Gets some IInputAssistantItem objects according to a specified selection in tree view.
		/// </summary>
		/// <returns>Returns always empty array.</returns>
		public IInputAssistantItem[] GetItems()
		{
			// A placeholder has no members. A new empty array is returned on each call, never
			// null.
			return new IInputAssistantItem[0];
		} // GetItems()
		
		/// <summary>
		/// Gets the comment.
		/// </summary>
		/// <value>
		/// The comment.
		/// </value>
		public string Comment
		{
			get
			{
				return null;
			} // Comment
		} // Comment
		
		/// <summary>
		/// Adds IntelliSense items.
		/// </summary>
		/// <param name="stAccessPath">Access path of current IntelliSense item.</param>
		/// <remarks>Adds this placeholder under its name unless an item of that name is already present.</remarks>
		public void AddIntelliSenseItems(string stAccessPath, Dictionary<string, IInputAssistantItem> items)
		{
			// The first entry under a name wins. An item already present under the same name is
			// kept, and this placeholder is skipped.
			if (!items.ContainsKey(Name))
			{
				items[Name] = this;
			}
		} // AddIntelliSenseItems()
	} // PlaceholderInputAssistantItem
}
