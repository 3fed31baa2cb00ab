/*
 * Hosts a caption and a tree-table view of a signature's parameters. Initialize sets the localized
 * caption and passes the signature, item, owner and top-level flag to a new
 * ParameterTreeTableModel, which supplies the view's rows.
 */
using System;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor
{
	public partial class ParameterView : UserControl
	{
		public ParameterView()
		{
		  InitializeComponent();
		}
		
	  public void Initialize(ISignature signature, ILibManItem3 libmanitem, ILibManEditor owner, bool bTopLevelItem) 
	  {
		  // Only the signature is checked here; the other arguments go to the model as given.
		  if (signature == null)
			  throw new ArgumentNullException("signature");
      this._captionLabel.Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ParameterList");
		  this._signatureView.Model = new ParameterTreeTableModel(signature, libmanitem, owner, bTopLevelItem);
		}
	}
}
