/*
 * Creates interface objects, either from batch arguments or from what is typed into its wizard
 * page. The page's values become a two-element argument array. Create checks that array and writes
 * element 1 as the text of the new object's embedded declaration. AssignBatchArgumentsToWizardPage
 * feeds element 1 back into a page. One wizard page exists per factory and backs both WizardPage
 * and ObjectNameControl, and parent checks go to Common with the object treated as new.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VarDeclObject;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Debug = System.Diagnostics.Debug;

namespace PELTELOR.ElreVia.InterfaceObject
{
	/// <summary>
	/// <see cref="IObjectFactory"/> for an IInterfaceObject
	/// </summary>
	[TypeGuid("{BA500454-239A-4e1c-91E7-B63C8126B31B}")]
	public class InterfaceObjectFactory : IObjectFactory2
	{
		public Control ObjectNameControl
		{
			get
			{
				return _wizardPage.ObjectNameControl;
			}
		}

		public Icon LargeIcon
		{
			get { return this.SmallIcon; }
		}

		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InterfaceObjectDescription");
			}
		}

		public Guid Namespace
		{
			get { return InterfaceObject.NamespaceGuid; }
		}

		public string ObjectBaseName
		{
			get { return "ITF"; }
		}

		public IObject Create(string[] stBatchArguments)
		{
			this.CheckBatchArguments(stBatchArguments);
			// Element 0 is not read here. A null element 1 yields an empty declaration text.
			string stInterface = stBatchArguments[1] == null ? String.Empty : stBatchArguments[1];

			// create object
			InterfaceObject obj = (InterfaceObject)ComponentManager.Singleton.CreateInstance(InterfaceObject.TypeGuid);

			// create text-interface
			Debug.Assert(obj.Interface is ITextVarDeclObject);
			((ITextVarDeclObject)obj.Interface).TextDocument.Text = stInterface;

			return obj;
		}

		public IObject Create()
		{
			// Uses the factory's own page, so the name and EXTENDS clause typed there become the
			// text. For example, name Foo extending Bar gives INTERFACE Foo EXTENDS Bar followed
			// by a newline.
			return this.Create(this.CreateBatchArgumentsFromWizardPage(this._wizardPage));
		}
	
		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{
			;
		}

		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InterfaceObjectName");
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.InterfaceObject.Resources.InterfaceSmall.ico");
			}
		}

		public Control WizardPage
		{
			get { return this._wizardPage; }
		}

		public bool AcceptsParentObject(IObject parentObject)
		{
			// Passing false marks the object as new, so Common refuses every parent while the
			// extended programming features setting is off. Otherwise a null or application parent
			// is accepted and any other parent, PLC logic included, is refused.
			return Common.AcceptsParentObject(parentObject, false);
		}

		public Type ObjectType
		{
			get { return typeof(InterfaceObject); }
		}

		public Type[] EmbeddedObjectTypes
		{
			// A new array is built on each call.
			get { return new Type[] { typeof(IVarDeclObject) }; }
		}

		private InterfaceWizardPage _wizardPage = new InterfaceWizardPage();


		#region IObjectFactory2 Members

		public string[] CreateBatchArgumentsFromWizardPage(Control wizardPage)
		{
			if (wizardPage == null)
			{
				throw new ArgumentNullException("wizardPage");
			}
			// This local is the page passed in, not the factory's field. A control that is not an
			// InterfaceWizardPage makes the cast throw.
			InterfaceWizardPage _wizardPage = (InterfaceWizardPage)wizardPage;

			// Element 0 is always the string form of Guid.Empty, and element 1 is the page's
			// generated declaration header.
			string[] stsArguments = new string[2];

			// Arg 0: parent guid
			stsArguments[0] = Guid.Empty.ToString();

			// Arg 1: interface text
			stsArguments[1] = _wizardPage.InterfaceText;

			return stsArguments;
		}

		public void AssignBatchArgumentsToWizardPage(Control wizardPage, string[] stsArguments)
		{
			if (wizardPage == null)
			{
				throw new ArgumentNullException("wizardPage");
			}
			// Throws for a null array or for fewer than two elements before the page is touched.
			this.CheckBatchArguments(stsArguments);

			InterfaceWizardPage _wizardPage = (InterfaceWizardPage)wizardPage;

			// Arg 1: fill from interface text
			string stItf = stsArguments[1] == null ? String.Empty : stsArguments[1];
			// Only the EXTENDS controls are set from the parsed text; the name box keeps its
			// content.
			_wizardPage.FillFromInterfaceText(stItf);
		}

		public void ObjectCreated(int nProjectHandle, Guid guidObject, string[] stsArguments)
		{
			;
		}
		#endregion

		private void CheckBatchArguments(string[] stBatchArguments)
		{
			if (stBatchArguments == null)
			{
				throw new ArgumentNullException("stBatchArguments");
			}
			// Two elements match the parent GUID and interface text written by
			// CreateBatchArgumentsFromWizardPage. Longer arrays pass, and their extra elements are
			// not read.
			if (stBatchArguments.Length < 2)
			{
				throw new ElreVia.Core.Commands.BatchTooFewArgumentsException(new string[0], stBatchArguments.Length, 2);
			}
		}
	}
}
