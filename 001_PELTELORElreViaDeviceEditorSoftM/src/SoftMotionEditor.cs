/*
 * Connector editor that builds a fixed set of pages for a SoftMotion connector, chosen by the
 * module type passed at construction. The host sets ConnectorEditorFrame and ConnectorId. Setting
 * the frame subscribes to its parameter-changed event and fetches the device controller. After
 * that, Reload creates the pages, and every parameter change makes each page reread its values.
 * Pages reach the connector only through one shared SMDeviceContext that points back at this
 * editor. The private helpers edit a parameter's I/O variable mapping and pull an object id out of
 * its custom XML items.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using System.Windows.Forms;
using System.IO;
using System.Xml;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
    /// <summary>
    /// Implementing the ElreVia interfaces for a SoftMotion Editor layout.
    /// </summary>
    public class SoftMotionEditor : IConnectorEditor, IBaseDeviceEditor
    {
        /// <summary>
        /// Fixed at construction; decides which pages Reload builds.
        /// </summary>
        protected int _iModuleType;
        protected HideParameterDelegate _paramFilter;
        protected int _iConnectorId;
        /// <summary>
        /// Null until the host assigns a frame; the event subscription and _dc both depend on it.
        /// </summary>
        protected IConnectorEditorFrame _parentFrame;
        protected UserControl _control;
        private List<ISMEditorPage> _pages;
        /// <summary>
        /// Assigned only in AttachEventHandlers, so it stays null until a frame has been set.
        /// </summary>
        protected IDeviceController _dc;
        protected DeviceConnectionState _dcs;

        public SoftMotionEditor(int iModuleType)
        {
            _iModuleType = iModuleType;
            _pages = new List<ISMEditorPage>();
        }

        public bool IsConnected
        {
            get
            {
                ModuleStatus status = new ModuleStatus();
                // Uses _dc and _parentFrame without null checks, so a frame must have been set
                // first. The result is the controller's return value; the status it fills in is
                // not kept.
                return _dc.GetModuleStatus(_parentFrame.Editor.ProjectHandle, _parentFrame.Editor.ObjectGuid, _iConnectorId, ref status);
            }
        }

        public void AttachParameterChangedEventHandler()
        {
            if (_parentFrame != null)
            {
                _parentFrame.ParameterChanged += new ParameterChangedEventHandler(_ehParameterChanged);
            }
        }

        protected void AttachEventHandlers()
        {
            AttachParameterChangedEventHandler();
            _dc = (IDeviceController)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceController).FullName);
        }

        public void DetachParameterChangedEventHandler()
        {
            if (_parentFrame != null)
            {
                // A new delegate for the same method and target compares equal in C#, so this
                // removes the handler added in AttachParameterChangedEventHandler.
                _parentFrame.ParameterChanged -= new ParameterChangedEventHandler(_ehParameterChanged);
            }
        }
        protected void DetachEventHandlers()
        {
            DetachParameterChangedEventHandler();
        }

        #region IConnectorEditor Members

        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get
            {
                return _parentFrame;
            }
            set
            {
                // Detach runs before _parentFrame is overwritten, since detaching unsubscribes
                // from the frame stored there. Handlers are detached whenever a frame was
                // attached before.
                if (_parentFrame != null)
                    DetachEventHandlers();

                _parentFrame = value;

                // Attaching also fetches the device controller again, so _dc is refreshed each
                // time a frame is set.
                if (value != null)
                    AttachEventHandlers();
            }
        }

        public HideParameterDelegate GetParameterFilter()
        {
            return _paramFilter;
        }

        public int ConnectorId
        {
            set
            {
                _iConnectorId = value;
            }
            get
            {
                return _iConnectorId;
            }
        }

        public virtual IEditorPage[] Pages
        {
            get
            {
                // Copying into a new array keeps callers from changing the editor's own page list.
                IEditorPage[] varPages = new IEditorPage[_pages.Count];
                for (int i = 0; i < _pages.Count; i++)
                    varPages[i] = _pages[i];
                return varPages;
            }
        }

        public virtual bool HideGenericEditor
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Pages are made on the first call only; a later call reads the parameters into them
        /// again. A module type not listed here gets no pages. All pages share one context.
        /// </summary>
        public void Reload()
        {
            if (_pages.Count > 0)
            {
                foreach (ISMEditorPage page in _pages)
                    page.ReadParams();
                return;
            }
            // The context keeps a reference to this editor rather than to the frame, so the pages
            // follow a frame assigned later.
            SMDeviceContext ctx = new SMDeviceContext(this);
            // The types handled here are the same twelve the factory accepts, so every editor it
            // creates gets at least one page.
            if (_iModuleType == SMConstants.SM_DRIVE_GENERAL)
            {
                _pages.Add(new BasicPage(ctx));
            }
            else if (_iModuleType == SMConstants.SM_DRIVE_CAN
                || _iModuleType == SMConstants.SM_DRIVE_ETHERCAT
                || _iModuleType == SMConstants.SM_DRIVE_SPECIFIC)
            {
                _pages.Add(new BasicPage(ctx));
                _pages.Add(new ScalingMappingPage(ctx));
            }
            else if (_iModuleType == SMConstants.SM_DRIVE_POSCONTROL)
            {
                _pages.Add(new BasicPage(ctx));
                _pages.Add(new ScalingMappingPage(ctx));
                _pages.Add(new PosControlPage(ctx));
            }
            else if (_iModuleType == SMConstants.SM_ENCODER ||
                     _iModuleType == SMConstants.SM_ENCODER_FIX ||
                     _iModuleType == SMConstants.SM_ENCODER_CAN ||
                     _iModuleType == SMConstants.SM_ENCODER_ETHERCAT)
            {
                _pages.Add(new EncoderPage(ctx));
            }
            else if (_iModuleType == SMConstants.SM_DRIVE_LOGIC)
            {
                _pages.Add(new LogicPage(ctx));
            }
            else if (_iModuleType == SMConstants.SML_DRIVE_CAN || _iModuleType == SMConstants.SML_DRIVE_ETHERCAT)
            {
                _pages.Add(new SoftMotionLightPage(ctx));
            }

            //Reading parameters into page controls
            foreach (ISMEditorPage page in _pages)
            {
                page.ReadParams();
            }
        }

        public void Save(bool bCommit)
        {
        }

        #endregion

        private void _ehParameterChanged(object sender, ParameterChangedEventArgs e)
        {
            // Any parameter change on the frame rereads every page, not only the page showing the
            // changed parameter.
            foreach (ISMEditorPage page in _pages)
            {
                page.ReadParams();
            }
        }

        private void _ehBeforeLogin(object sender, OnlineCancelEventArgs e)
        {
            foreach (ISMEditorPage page in _pages)
            {
                page.BeforeLogin();
            }
        }

        private void _ehAfterLogin(object sender, OnlineEventArgs e)
        {
            foreach (ISMEditorPage page in _pages)
            {
                page.AfterLogin();
            }
        }

        private void _ehBeforeLogout(object sender, OnlineCancelEventArgs e)
        {
            foreach (ISMEditorPage page in _pages)
            {
                page.BeforeLogout();
            }
        }

        // Set Mapping TO variable
        private void SetMappingTo(IParameter paramDrive, string sVariable)
        {
            // The mapping with id -1 is looked up first. An existing one is repointed to the
            // variable with CreateVariable cleared; otherwise a new mapping for the variable is
            // added.
            IVariableMapping vm = paramDrive.IoMapping.VariableMappings.GetById(-1);
            if (vm != null)
            {
                vm.Variable = sVariable;
                vm.CreateVariable = false;
            }
            else
            {
                paramDrive.IoMapping.VariableMappings.AddMapping(sVariable, false);
            }
        }

        // Search and read ObjectID from CustomItems
        private bool GetObjectIDFromCustomParams(IParameter paramDrive, out string sObjectID)
        {
            // Starts empty so the out value is defined on every false return, including a null
            // parameter.
            sObjectID = "";
            if (paramDrive != null)
            {
                // Each custom item's Data is parsed as XML. The first cs:ObjectID element found in
                // any item wins, and the node read right after it supplies the value, which is the
                // element's text when it holds plain text.
                foreach (ICustomItem ci in paramDrive.CustomItems)
                {
                    StringReader stringReader = new StringReader(ci.Data);
                    System.Xml.XmlReader xmlReader = new System.Xml.XmlTextReader(stringReader) { XmlResolver = null };
                    do
                    {
                        xmlReader.Read();
                        if (xmlReader.NodeType == XmlNodeType.Element &&
                            xmlReader.Name.Equals("cs:ObjectID"))
                        {
                            xmlReader.Read();
                            sObjectID = xmlReader.Value;
                            return true;
                        }
                    } while (!xmlReader.EOF);
                    xmlReader.Close();
                    stringReader.Close();
                }
            }
            return false;
        }

    }
}
