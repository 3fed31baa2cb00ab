/*
 * Defines two method object kinds and the factories that build them. Interface methods hold only a
 * declaration, while POU methods hold a declaration plus an implementation. A factory's
 * parameterless Create turns its own wizard page into batch arguments and hands them to
 * Create(string[]). In those arguments, [0] is an empty-guid placeholder, [1] is the declaration
 * text, and for POU methods [2] is the implementation factory's type guid. Create resolves that
 * guid through ComponentManager. AssignBatchArgumentsToWizardPage runs the opposite way, and the
 * parent check is delegated to Common.
 */
namespace PELTELOR.ElreVia.MethodObject
{
	#region Using Directives

    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;

    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Commands;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.ImplementationObject;
    using PELTELOR.ElreVia.InterfaceObject;
    using PELTELOR.ElreVia.POUObject;
    using PELTELOR.ElreVia.PlcLogicObject;
    using PELTELOR.ElreVia.VarDeclObject;

	#endregion

    #region InterfaceMethodObject

    /// <summary>
    /// This attribute is what the static TypeGuid property returns and what the factory passes to
    /// ComponentManager to instantiate the class.
    /// </summary>
    [TypeGuid("{F89F7675-27F1-46b3-8ABB-B7DA8E774FFD}")]
    [StorageVersion("3.3.0.0")]
    public class InterfaceMethodObject : AbstractMethodObject, IInterfaceMethodObject
	{
		/// <summary>
		/// The getter always returns null and the setter discards its value, so an interface method
		/// never carries an implementation.
		/// </summary>
		public override IImplementationObject Implementation
		{
			get { return null; }
			set {} 
		}

        /// <summary>
        /// Builds a new array on every call, holding only the declaration.
        /// </summary>
        public override IEmbeddedObject[] EmbeddedObjects { get { return new IEmbeddedObject[] { Interface }; } }

        /// <summary>
        /// Reads the attribute without inheritance, so it reflects this exact class.
        /// </summary>
        public static Guid TypeGuid { get { return ((TypeGuidAttribute)Attribute.GetCustomAttribute(typeof(InterfaceMethodObject), typeof(TypeGuidAttribute), false)).Guid; } }
	}

	#endregion

	#region POUMethodObject

    [TypeGuid("{F8A58466-D7F6-439f-BBB8-D4600E41D099}")]
    [StorageVersion("3.3.0.0")]
    public class POUMethodObject : AbstractMethodObject, IPOUMethodObject
	{
		#region private fields
        private IImplementationObject m_implementation;
		#endregion

        [ DefaultDuplication(DuplicationMethod.Deep)]
        [ StorageVersion("3.3.0.0")]
        [ DefaultSerialization("Implementation")]
        public override IImplementationObject Implementation
		{
			get { return m_implementation; }
			// Storing the field before calling UpdateImplementation matters for the factory, which
			// assigns the implementation only after the object already exists.
			set 
			{
				m_implementation = value;
				
				// because the methodobject can be created rather unaware of the fact that its methodobject it have to take action
				UpdateImplementation();
			}
		}

        public override IEmbeddedObject[] EmbeddedObjects
        {
            // Order is declaration first, then implementation; the second entry is null until
            // Implementation has been assigned.
            get { return new IEmbeddedObject[] { Interface, Implementation }; }
        }

        public static Guid TypeGuid { get { return ((TypeGuidAttribute)Attribute.GetCustomAttribute(typeof(POUMethodObject), typeof(TypeGuidAttribute), false)).Guid; } }
	}

	#endregion

    #region AbstractMethodObjectFactory

    /// <summary>
    /// Each factory instance owns one wizard page, created and initialized in the constructor. Both
    /// Create() and the control properties use that same page.
    /// </summary>
    public abstract class AbstractMethodObjectFactory : IObjectFactory2
    {
        private MethodWizardPage m_wizardPage;

        protected AbstractMethodObjectFactory(bool bPOUMethod)
        {
            m_wizardPage = new MethodWizardPage();
            // bPOUMethod is true only from POUMethodObjectFactory, and false from
            // InterfaceMethodObjectFactory.
            m_wizardPage.Initialize(bPOUMethod);
        }

        public abstract IObject Create(string[] stBatchArguments);
        public abstract Type ObjectType { get; }
        public abstract Type[] EmbeddedObjectTypes { get; }
        public abstract string[] CreateBatchArgumentsFromWizardPage(Control wizardPage);
        public abstract string Name { get; }

        public IObject Create()
        {
            // Going through batch arguments means wizard-driven and batch-driven creation share
            // one creation path.
            return this.Create(CreateBatchArgumentsFromWizardPage(m_wizardPage));
        }

        public Control ObjectNameControl
        {
            get { return m_wizardPage.ObjectNameControl; }
        }

        public Icon LargeIcon
        {
            // No separate large icon is loaded; the small one is reused.
            get { return this.SmallIcon; }
        }

        public string Description
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MethodObjectDescription"); }
        }

        public Guid Namespace
        {
            get { return AbstractMethodObject.NamespaceGuid; }
        }

        public string ObjectBaseName
        {
            get { return "METH"; }
        }

        /// <summary>
        /// Nothing happens after creation.
        /// </summary>
        public void ObjectCreated(int nProjectHandle, Guid guidObject)
        {
        }

        public Icon SmallIcon
        {
            get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.MethodObject.Resources.MethodSmall.ico"); }
        }

        public Control WizardPage
        {
            get { return m_wizardPage; }
        }

        public bool AcceptsParentObject(IObject parentObject)
        {
            // Passes false so that newly created methods also face the feature-setting gate.
            return Common.AcceptsParentObject(parentObject, this.ObjectType, false);
        }

        protected string InterfaceText
        {
            get { return m_wizardPage.InterfaceText; }
        }

        protected IImplementationObjectFactory ImplementationObjectFactory
        {
            get { return m_wizardPage.ImplementationObjectFactory; }
        }

        /// <summary>
        /// Needs at least two arguments. Element [1] becomes the interface text, with null treated
        /// as empty. A third element, if present, is parsed with new Guid, which throws
        /// FormatException on a malformed string. That guid instantiates an implementation factory
        /// whose type guid selects the language on the page.
        /// </summary>
        public void AssignBatchArgumentsToWizardPage(Control wizardPage, string[] stsArguments)
        {
            if (wizardPage == null)
            {
                throw new ArgumentNullException("wizardPage");
            }
            if (stsArguments == null)
            {
                throw new ArgumentNullException("stsArguments");
            }
            if (stsArguments.Length < 2)
            {
                throw new ArgumentException("too few arguments passed", "stsArguments");
            }

            // Throws InvalidCastException for any control that is not a MethodWizardPage.
            MethodWizardPage page = (MethodWizardPage)wizardPage;
            
            if (stsArguments.Length >= 3)
            {
                IImplementationObjectFactory f = (IImplementationObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid(stsArguments[2]));
                ImplObjectFactoryEntry entry = new ImplObjectFactoryEntry(f);
                page.SelectLanguage(entry.TypeGuidString);
            }

            string interfaceText = stsArguments[1] != null ? stsArguments[1] : string.Empty;
            page.FillFromInterfaceText(interfaceText);
        }

        public void ObjectCreated(int nProjectHandle, Guid guidObject, string[] stsArguments)
        {
        }
    }
    #endregion

    #region InterfaceMethodObjectFactory

    [ TypeGuid("{B97EC42F-F6F6-4807-B0D7-23504B1C801A}")]
    public class InterfaceMethodObjectFactory : AbstractMethodObjectFactory
    {
        public InterfaceMethodObjectFactory() : base(false) { }

        /// <summary>
        /// Needs at least two arguments; anything beyond [1] is ignored.
        /// </summary>
        public override IObject Create(string[] stBatchArguments)
        {
            if (stBatchArguments == null)
            {
                throw new ArgumentNullException("stBatchArguments");
            }
            if (stBatchArguments.Length < 2)
            {
                throw new BatchTooFewArgumentsException(new string[0], stBatchArguments.Length, 2);
            }

            //args[0] not used here because guid is generated in the object constructor
            string strInterface = stBatchArguments[1] != null ? stBatchArguments[1] : string.Empty;

            // The Debug.Assert only runs in debug builds; the cast on the next statement is
            // executed either way.
            InterfaceMethodObject m = (InterfaceMethodObject)ComponentManager.Singleton.CreateInstance(InterfaceMethodObject.TypeGuid);
            Debug.Assert(m.Interface is ITextVarDeclObject);
            ((ITextVarDeclObject)m.Interface).TextDocument.Text = strInterface;
            return m;
        }

        public override Type ObjectType
        {
            get { return typeof(InterfaceMethodObject); }
        }

        public override Type[] EmbeddedObjectTypes
        {
            get { return new Type[] { typeof(IVarDeclObject) };  }
        }

        public override string[] CreateBatchArgumentsFromWizardPage(Control wizardPage)
        {
            if (wizardPage == null)
            {
                throw new ArgumentNullException("wizardPage");
            }
            MethodWizardPage page = (MethodWizardPage)wizardPage;
            // The interface variant produces two entries, so it never carries an implementation
            // guid.
            string[] args = new string[2];
            args[0] = Guid.Empty.ToString();
            args[1] = page.InterfaceText;
            return args;
        }

        public override string Name { get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MethodObjectNameItf"); } }
    }

    #endregion

    #region POUMethodObjectFactory

    [ TypeGuid("{FE026DD4-7A8C-4957-8914-469AC267B966}")]
    public class POUMethodObjectFactory : AbstractMethodObjectFactory
    {
        public POUMethodObjectFactory() : base(true) { }

        /// <summary>
        /// Requires exactly three arguments and throws the matching batch exception for fewer or
        /// more.
        /// </summary>
        public override IObject Create(string[] stBatchArguments)
        {
            if (stBatchArguments.Length < 3)
            {
                throw new BatchTooFewArgumentsException(new string[0], stBatchArguments.Length, 3);
            }
            if (stBatchArguments.Length > 3)
            {
                throw new BatchTooManyArgumentsException(new string[0], stBatchArguments.Length, 3);
            }
 
            //args[0] not used here because guid is generated in the object constructor
            string strInterface = stBatchArguments[1] != null ? stBatchArguments[1] : string.Empty;
            // The implementation factory is created from args[2] before the method object, so a
            // bad guid fails before any object exists.
            IImplementationObjectFactory f = (IImplementationObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid(stBatchArguments[2]));
            POUMethodObject m = (POUMethodObject)ComponentManager.Singleton.CreateInstance(POUMethodObject.TypeGuid);
            Debug.Assert(m.Interface is ITextVarDeclObject);
            ((ITextVarDeclObject)m.Interface).TextDocument.Text = strInterface;
            // Assigning through the property triggers UpdateImplementation on the new method
            // object.
            m.Implementation = f.Create();
            return m;
        }

        public override Type ObjectType { get { return typeof(POUMethodObject); } }

        public override Type[] EmbeddedObjectTypes { get { return new Type[] { typeof(IVarDeclObject), typeof(IImplementationObject) } ; } }

        public override string[] CreateBatchArgumentsFromWizardPage(Control wizardPage)
        {
            if (wizardPage == null)
            {
                throw new ArgumentNullException("wizardPage");
            }
            MethodWizardPage page = (MethodWizardPage)wizardPage;

            string[] args = new string[3];
            args[0] = Guid.Empty.ToString();
            args[1] = page.InterfaceText;
            // TypeGuidFromPublicObject throws ArgumentException unless the selected factory's
            // class carries its own TypeGuid attribute.
            args[2] = Common.TypeGuidFromPublicObject(page.ImplementationObjectFactory).ToString();
            return args;
        }

        public override string Name { get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MethodObjectNameImpl"); } }
    }

    #endregion

} // namespace PELTELOR.ElreVia.MethodObject
