/*
 * Supplies the catalogue entry for the "open dialog" input action. It reports the action's name,
 * description and icons from resources, creates the InputOpenDialogControl editor, and creates new
 * InputOpenDialogAction instances. Both availability checks accept every element, event and
 * condition.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualPaintCommands;
using System.ComponentModel.Design;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.ActionObject;

namespace PELTELOR.ElreVia.VisualElem
{
	[TypeGuid("{35D45270-C5A5-44ff-9FD4-2D336919356A}")]
	public class InputOpenDialogActionFactory : IInputActionFactory2
	{
		#region IInputActionFactory2 Members

		/// <summary>
		/// Every element and event qualifies.
		/// </summary>
		public bool IsAvailable(IVisualElem elem, string stEvent)
		{
			return true;
		}

		/// <summary>
		/// The same icon serves as both small and large.
		/// </summary>
		public System.Drawing.Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		public string Description
		{
			get { return Strings.InputOpenDialog_Description; }
		}

		public string Name
		{
			// Looked up through the engine's resource manager on every access.
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InputOpenDialog_Name"); }
		}

		public Control CreateControl()
		{
			return new InputOpenDialogControl();
		}

		public IInputAction CreateInputAction()
		{
			return new InputOpenDialogAction();
		}

		public System.Drawing.Icon SmallIcon
		{
            get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualElem.Resources.ExecuteSmall.ico"); }
		}

		public string Category
		{
			get { return string.Empty; }
		}

		#endregion

		#region IInputActionFactory3 Members

		public bool IsAvailable(IVisualElem elem, InputActionCondition condition, string stEvent)
		{
			return true;
		}

		public Type GetActionType()
		{
			// Must match the type that CreateInputAction returns.
			return typeof(InputOpenDialogAction);
		}

		#endregion
	}

}
