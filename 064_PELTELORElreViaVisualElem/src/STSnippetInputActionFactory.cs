#region ----** Using Statements **----
using System;
using System.Text;
using PELTELOR.ElreVia.Core.Components;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using System.Drawing;
using System.Resources;
using PELTELOR.ElreVia.Core.LanguageModel;

#endregion
namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// A factory for STSnippetInputAction
	/// </summary>
	[TypeGuid("{77767C4A-B032-4BA8-89DC-9FE161F04793}")]
	public class STSnippetInputActionFactory : IInputActionFactory2, ISTSnippetInputActionCreator
	{
		#region IInputActionFactory2 Members

		/// <summary>
		/// Check if the IInputAction is available.
		/// </summary>
		/// <param name="elem">The containing visu element.</param>
		/// <param name="stEvent">The event to check.</param>
		/// <returns>True if available, false otherwise.</returns>
		public bool IsAvailable(IVisualElem elem, string stEvent)
		{
			// The action is offered for every element and every event.
			return true;
		}

		#endregion

		#region IIconized Members

		/// <summary>
		/// Gets the large icon.
		/// </summary>
		/// <value>A 32x32 pixel icon.</value>
		public Icon LargeIcon
		{
			// The large icon uses the small icon, so both show the same image.
			get { return this.SmallIcon; }
		}
		#endregion
		
		#region IChoosable Members

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <value>The longer descriptive text for this choosable item.</value>
		public string Description
		{
			get
			{
				// Looked up on every access, so the current resource language is used.
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "STSnippetInput_Description");
			}
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The short textual name.</value>
		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "STSnippetInput_Name");
			}
		}

		/// <summary>
		/// Gets the category.
		/// </summary>
		/// <value>Returns an empty string.</value>
		public string Category
		{
			get { return string.Empty; }
		}
		#endregion

		#region ISTSnippetInputActionCreator Members

		/// <summary>
		/// Creates the control.
		/// </summary>
		/// <returns>A new instance of STSnippetInputActionControl.</returns>
		public Control CreateControl()
		{
			return new STSnippetInputActionControl();
		}

		/// <summary>
		/// Creates the input action.
		/// </summary>
		/// <returns>A new instance of STSnippetInputAction.</returns>
		public IInputAction CreateInputAction()
		{
			// The string constructor throws on null, so a factory without a preset snippet creates
			// an action with empty code.
			if (_stSnippet != null)
			{
				return new STSnippetInputAction(_stSnippet);
			}
			else
			{
				return new STSnippetInputAction();
			}
		}

		/// <summary>
		/// Gets the icon displayed in the dropdown menu of the hotkey button.
		/// </summary>
		/// <value>A 16x16 pixel icon.</value>
		public Icon SmallIcon
		{
			get
			{
				// The icon is loaded from an embedded resource in this type's assembly by its full
				// resource name.
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.VisualElem.Resources.ExecuteSmall.ico");
			}
		}

		/// <summary>
		/// Checks if an IInputAction created by this factory is available in a specifed configuration.
		/// </summary>
		/// <param name="elem">The visualization element where the command is to be inserted.</param>
		/// <param name="condition">The calling condition of the command.</param>
		/// <param name="stEvent">The event to execute the command.</param>
		/// <returns>True if available, false otherwise.</returns>
		public bool IsAvailable(IVisualElem elem, InputActionCondition condition, string stEvent)
		{
			// The action is offered for every element, condition and event.
			return true;
		}
		#endregion

		#region IInputActionCreator Members

		/// <summary>
		/// Gets the action type.
		/// </summary>
		/// <returns>The type of IInputAction created by this factory.</returns>
		public Type GetActionType()
		{
			return typeof(STSnippetInputAction);
		}
		#endregion

		/// <summary>
		/// An optional preset code; it stays set, so every later CreateInputAction call uses it
		/// until it is changed.
		/// </summary>
		string _stSnippet;

		#region ISTSnippetInputActionCreator Members

		/// <summary>
		/// ST snippet(s), oneline command e.g. appAppCounter := appAppCounter + 1; OR multi lines.
		/// </summary>
		public string STSnippet
		{
			// Null means no preset, and CreateInputAction then uses the parameterless constructor.
			get { return _stSnippet; }
			set { _stSnippet = value; }
		}

		#endregion
	}
}
