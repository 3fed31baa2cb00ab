/*
 * A wizard page user control holding a name text box and two labels, all laid out from resources.
 * NameControl gives callers the text box as a plain Control.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.RecipeManObject
{
		#region RecipeDefinitionConfigWizardPage
		[AssociatedOnlineHelpTopic("core.recipemanager.editor.chm::/Recipe_Definition.htm")]
		public partial class RecipeDefinitionConfigWizardPage : UserControl
		{
			public RecipeDefinitionConfigWizardPage()
			{
				InitializeComponent();
			}

			public Control NameControl
			{
				get { return this._tbName; }
			}
		}
		#endregion
}
