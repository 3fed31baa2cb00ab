/*
 * Contract for the DUT wizard page: its control, name box, generated declaration, and parsing
 * back.
 */
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DUTObject
{
	interface IDUTWizardPage
	{
		Control Control
		{
			get;
		}

		Control ObjectNameControl
		{
			get;
		}

		string InterfaceText
		{
			get;
		}

		void FillFromInterfaceText(string stItf);
	}
}
