// Part of the stand-in for the platform: the action object {8AC092E5-...} (a body of its own below a
// POU; PLCopen import creates it by this GUID) and its factory, which adds it under a POU with the
// body of an implementation language (ST where none is named). Its language model is its body as an
// action of its POU (checked by the build in the POU's scope, as a method in its block's).
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.POUObject;

namespace PELTELOR.ElreVia.ActionObject
{
    [TypeGuid("{8AC092E5-3128-4e26-9E7E-11016C6684F2}")]
    [StorageVersion("3.3.0.0")]
    public class ActionObject : GenericObject2, IActionObject2, ILanguageModelProvider, IFindReplace
    {
        private static readonly Guid GUID_POUNAMESPACE = new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}");

        private IImplementationObject _implementation;
        private IMetaObject _metaObject;
        private readonly IdGenerator _idGen = new IdGenerator();

        /// <summary>The ids of the body's lines.</summary>
        private class IdGenerator : Utilities.DefaultUniqueIdGenerator, IUniqueIdGenerator
        {
        }

        [DefaultSerialization("UniqueIdGenerator")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.None)]
        private string UniqueIdGeneratorString
        {
            get { return _idGen.StoreToString(); }
            set { _idGen.RestoreFromString(value); }
        }

        [DefaultDuplication(DuplicationMethod.Deep)]
        [DefaultSerialization("Implementation")]
        [StorageVersion("3.3.0.0")]
        public IImplementationObject Implementation
        {
            get { return _implementation; }
            set
            {
                _implementation = value;
                if (_implementation != null)
                    _implementation.OwnerObject = this;
            }
        }

        public void SetImplementation(IImplementationObject implementation)
        {
            Implementation = implementation;
        }

        public IMetaObject MetaObject
        {
            get { return _metaObject; }
            set { _metaObject = value; }
        }

        public int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            return AcceptsParentObject(parentObject) && (childObjects == null || childObjects.Length == 0) ? 0 : 1;
        }

        public bool CanRename
        {
            get { return true; }
        }

        public bool CheckName(string stName)
        {
            return !string.IsNullOrEmpty(stName) && (char.IsLetter(stName[0]) || stName[0] == '_')
                && Array.TrueForAll(stName.ToCharArray(), c => char.IsLetterOrDigit(c) || c == '_');
        }

        public bool AcceptsParentObject(IObject parentObject)
        {
            return parentObject is IPOUObject;
        }

        public bool AcceptsChildObject(Type childObjectType)
        {
            return false;
        }

        public Guid Namespace
        {
            get { return GUID_POUNAMESPACE; }
        }

        public void HandleRenamed()
        {
        }

        public string GetPositionText(long nPosition)
        {
            return _implementation == null ? null : _implementation.GetPositionText(nPosition);
        }

        public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
        {
            return _implementation == null ? null : _implementation.GetContentString(ref nPosition, ref nLength, bWord);
        }

        /// <summary>Find and replace search the body, as a method's.</summary>
        public SearchableTextBlock[] GetSearchableTextBlocks()
        {
            IFindReplace search = _implementation as IFindReplace;
            return search == null ? null : search.GetSearchableTextBlocks();
        }

        public void Replace(long nPosition, int nLength, string stReplacement)
        {
            IFindReplace search = _implementation as IFindReplace;
            if (search != null)
                search.Replace(nPosition, nLength, stReplacement);
        }

        public IEmbeddedObject[] EmbeddedObjects
        {
            get { return _implementation == null ? new IEmbeddedObject[0] : new IEmbeddedObject[] { _implementation }; }
        }

        public IUniqueIdGenerator UniqueIdGenerator
        {
            get { return _idGen; }
        }

        /// <summary>An "action" of the POU (pou-id) with the header ACTION name and the body, in the POU's application.</summary>
        public string GetLanguageModel()
        {
            if (_metaObject == null || _implementation == null)
                return string.Empty;
            IMetaObjectStub pou = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
            IMetaObjectStub owner = pou.ParentObjectGuid == Guid.Empty ? null : SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, pou.ParentObjectGuid);
            System.Xml.Linq.XElement action = new System.Xml.Linq.XElement("action", new System.Xml.Linq.XAttribute("id", _metaObject.ObjectGuid),
                new System.Xml.Linq.XAttribute("pou-id", pou.ObjectGuid), new System.Xml.Linq.XAttribute("name", _metaObject.Name),
                new System.Xml.Linq.XElement("interface", "ACTION " + _metaObject.Name + "\r\n" + _implementation.GetDeclarationSnippet()),
                new System.Xml.Linq.XElement("body", _implementation.GetImplementationSnippet() ?? string.Empty));
            System.Xml.Linq.XElement model = new System.Xml.Linq.XElement("language-model", action);
            if (owner != null && typeof(ApplicationObject.IApplicationObject).IsAssignableFrom(owner.ObjectType))
                model.SetAttributeValue("application-id", owner.ObjectGuid);
            return model.ToString();
        }
    }

    [TypeGuid("{3B8E4F27-6A1D-4C59-B0E2-7D5F9A13C846}")]
    public class ActionObjectFactory : IObjectFactory
    {
        private static readonly Guid GUID_STIMPLEMENTATIONFACTORY = new Guid("{CC393387-A21C-4f68-A3E3-84C36951965D}");

        public string Name
        {
            get { return "Action"; }
        }

        public string Description
        {
            get { return "An action of a POU."; }
        }

        private static readonly Icon s_blankIcon = Icon.FromHandle(new Bitmap(16, 16).GetHicon());

        /// <summary>Add Object lists the factories with their icons: a blank one.</summary>
        public Icon SmallIcon
        {
            get { return s_blankIcon; }
        }

        public Icon LargeIcon
        {
            get { return null; }
        }

        public Guid Namespace
        {
            get { return new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}"); }
        }

        public Type ObjectType
        {
            get { return typeof(ActionObject); }
        }

        public Type[] EmbeddedObjectTypes
        {
            get { return null; }
        }

        public string ObjectBaseName
        {
            get { return "Action"; }
        }

        private readonly ActionWizardPage _wizardPage = new ActionWizardPage();

        /// <summary>The name and the implementation language of the action, as the transition's page asks them.</summary>
        public Control WizardPage
        {
            get { return _wizardPage; }
        }

        public Control ObjectNameControl
        {
            get { return _wizardPage.NameTextBox; }
        }

        public bool AcceptsParentObject(IObject parentObject)
        {
            return parentObject is IPOUObject;
        }

        /// <summary>An action in the language picked on the wizard page.</summary>
        public IObject Create()
        {
            IImplementationObjectFactory factory = _wizardPage.LanguageComboBox.SelectedItem as IImplementationObjectFactory;
            return Create(factory == null ? string.Empty : TypeGuidAttribute.FromObject(factory).Guid.ToString());
        }

        /// <summary>The argument is the GUID of the implementation factory of the body (none: ST).</summary>
        public IObject Create(params string[] stBatchArguments)
        {
            Guid factoryGuid = stBatchArguments != null && stBatchArguments.Length > 0 && !string.IsNullOrEmpty(stBatchArguments[0])
                ? new Guid(stBatchArguments[0]) : GUID_STIMPLEMENTATIONFACTORY;
            IImplementationObjectFactory factory = (IImplementationObjectFactory)ComponentManager.Singleton.CreateInstance(factoryGuid);
            ActionObject action = new ActionObject();
            action.Implementation = factory.Create();
            return action;
        }

        public void ObjectCreated(int nProjectHandle, Guid objectGuid)
        {
        }
    }

    /// <summary>The page of Add Object for an action: its name and its implementation language (ST first chosen).</summary>
    internal class ActionWizardPage : UserControl
    {
        internal readonly TextBox NameTextBox = new TextBox { Name = "_nameTextBox", Location = new Point(164, 8), Size = new Size(152, 20), TabIndex = 0 };
        internal readonly ComboBox LanguageComboBox = new ComboBox { Name = "_languageComboBox", Location = new Point(164, 36), Size = new Size(152, 21), TabIndex = 1, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };

        public ActionWizardPage()
        {
            Size = new Size(320, 64);
            Controls.Add(new Label { Text = "Name:", Location = new Point(8, 11), Size = new Size(136, 17) });
            Controls.Add(new Label { Text = "Implementation language:", Location = new Point(8, 39), AutoSize = true });
            Controls.Add(NameTextBox);
            Controls.Add(LanguageComboBox);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LanguageComboBox.Items.Clear();
            foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IImplementationObjectFactory).FullName, null))
            {
                IImplementationObjectFactory factory = null;
                try { factory = ComponentManager.Singleton.CreateInstance(guid) as IImplementationObjectFactory; }
                catch { }
                if (factory != null && !(factory is IRequiresState) && (!(factory is IImplementationObjectFactory2) || ((IImplementationObjectFactory2)factory).IsAvailable))
                {
                    LanguageComboBox.Items.Add(factory);
                    if (guid == new Guid("{CC393387-A21C-4f68-A3E3-84C36951965D}"))
                        LanguageComboBox.SelectedItem = factory;
                }
            }
        }
    }
}
