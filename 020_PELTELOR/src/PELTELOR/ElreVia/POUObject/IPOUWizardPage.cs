using System.Windows.Forms;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.POUObject
{
	/// <summary>
	/// What the POU factory reads from and writes to its wizard page, the full one
	/// (POUWizardPage) or the one for plain programming (SimplePOUWizardPage).
	/// </summary>
	internal interface IPOUWizardPage
	{
		Control Control { get; }

		Control ObjectNameControl { get; }

		bool SafePOU { get; set; }

		POULevel Level { get; }

		/// <summary>The declaration of the new POU as the page's settings give it.</summary>
		string InterfaceText { get; }

		IImplementationObjectFactory ImplementationObjectFactory { get; }

		/// <summary>The language of the methods added for implemented interfaces; null for none.</summary>
		IImplementationObjectFactory MethodImplementationObjectFactory { get; }

		/// <summary>Selects the language by the factory's TypeGuid string.</summary>
		void SelectLanguage(string stLanguage);

		/// <summary>Sets kind, return type, EXTENDS and IMPLEMENTS from a declaration.</summary>
		void FillFromInterfaceText(string stItf);
	}
}
