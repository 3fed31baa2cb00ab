using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceEditorSercos3
{
    /// <summary>
    /// Common part of the module pages whose content is not in the checkout (general, real-time
    /// data, drive, safety, safety I/O mapping): the page keeps its editor, frame and connector and
    /// shows itself under its name; it edits nothing of its own, so Reload and Save have nothing to do.
    /// </summary>
    public abstract class Sercos3ModulPageBase : UserControl, IEditorPage, IEditorPageAppearance
    {
        private Sercos3BaseEditor _editor;
        private IConnectorEditorFrame _ParentFrame;
        private int _ConnectorId;

        public Sercos3BaseEditor Editor
        {
            get { return _editor; }
            set { _editor = value; }
        }

        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get { return _ParentFrame; }
            set { _ParentFrame = value; }
        }

        public int ConnectorId
        {
            get { return _ConnectorId; }
            set { _ConnectorId = value; }
        }

        public Control Control
        {
            get { return this; }
        }

        public Icon Icon
        {
            get { return null; }
        }

        public abstract string PageName { get; }

        public abstract string PageIdentifier { get; }

        public virtual void Reload()
        {
        }

        public virtual void Save(bool bCommit)
        {
        }
    }

    public class SercosModulPage : Sercos3ModulPageBase
    {
        public override string PageName { get { return strings.Sercos3ModulPageName; } }
        public override string PageIdentifier { get { return Sercos3Constants.SERCOSIIIMODULEPAGE; } }
    }

    public class SercosModulRealTimeDataPage : Sercos3ModulPageBase
    {
        public override string PageName { get { return strings.Sercos3ModulRealTimeDataPageName; } }
        public override string PageIdentifier { get { return Sercos3Constants.SERCOSIIIMODULEREALTIMEDATAPAGE; } }
    }

    public class SercosModuleRealTimeDrive : Sercos3ModulPageBase
    {
        public override string PageName { get { return strings.Sercos3ModulRealTimeDrivePageName; } }
        public override string PageIdentifier { get { return Sercos3Constants.SERCOSIIIMODULEREALTIMEDRIVEPAGE; } }
    }

    public class SercosModulSafetyPage : Sercos3ModulPageBase
    {
        public override string PageName { get { return strings.Sercos3ModulSafetyPageName; } }
        public override string PageIdentifier { get { return Sercos3Constants.SERCOSIIIMODULESAFETYPAGE; } }
    }

    public class SercosIOMappingSafetyPage : Sercos3ModulPageBase
    {
        public override string PageName { get { return strings.Sercos3IOMappingSafetyPageName; } }
        public override string PageIdentifier { get { return Sercos3Constants.SERCOSIIIIOMAPPINGSAFETYPAGE; } }
    }

    /// <summary>The init page of a slave connector: the module init page on the slave's IDNs (its
    /// IDN dialog is the slave's one).</summary>
    public class SercosSlaveInitPage : SercosModulInitPage
    {
    }

    /// <summary>Shows the proprietary parameters of the editor (IDN and value).</summary>
    public class UserParameterControl : UserControl
    {
        private Sercos3BaseEditor _editor;
        private ListView _listView = new ListView();

        public UserParameterControl()
        {
            _listView.Dock = DockStyle.Fill;
            _listView.View = View.Details;
            _listView.Columns.Add(strings.TreetableColumnIDN, 120);
            _listView.Columns.Add(strings.TreetableColumnValue, 120);
            Controls.Add(_listView);
        }

        public Sercos3BaseEditor Editor
        {
            get { return _editor; }
            set { _editor = value; }
        }

        /// <summary>Whether a parameter was changed here since the last save.</summary>
        public bool Change { get; set; }

        public void Reload()
        {
            _listView.Items.Clear();
            foreach (SercosPropritaryParameterSet parameter in _editor.Conditions.Parameters)
                _listView.Items.Add(new ListViewItem(new string[] { parameter.EIDN.ToString(), parameter.GetValue }));
            Change = false;
        }
    }
}
