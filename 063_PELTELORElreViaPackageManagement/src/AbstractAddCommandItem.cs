/*
 * Describes a package item that adds a command, identified by a GUID, to the frame configuration
 * at a given insertion path and position. The protected constructor reads every setting from an
 * XML element after checking which child elements may appear. The parameterless constructor is for
 * deserialization only. The base class supplies the shared frame-configuration cache and the
 * finalization. The data id combines the command GUID with the context's current profile and
 * call-data value, and GetCallDataValues lists the enumerated users plus one null entry.
 */
using System;
using System.ComponentModel;
using System.Xml;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.PackageManagement
{
    [Serializable]
    abstract class AbstractAddCommandItem : AbstractFrameConfigurationItem, IAddCommandItem
    {
        public override string GetDataText()
        {
            return _commandGuid.ToString();
        }

        public override bool AcceptsChild(object child)
        {
            return false;
        }

        [LocalizedDisplayName("PropertyGridAbstractAddCommandItemDisplayNameAttributeCommand"), LocalizedDescription("PropertyGridAbstractAddCommandItemDescriptionAttributeCommand")]
        [Browsable(true)]
        [Mandatory(MandatoryCheckType.Guid)]
        [TypeConverter(typeof(GuidConverter))]
        public Guid CommandGuid
        {
            get { return _commandGuid; }
            set { _commandGuid = value; }
        }

        [LocalizedDisplayName("PropertyGridAbstractAddCommandItemDisplayNameAttributeInsertionPath"), LocalizedDescription("PropertyGridAbstractAddCommandItemDescriptionAttributeInsertionPath")]
        [TypeConverter(typeof(LocalizedStringConverter))]
        [Browsable(true)]
        [Mandatory(MandatoryCheckType.String)]
        public virtual ILocalizedString InsertionPath
        {
            get { return _lstInsertionPath; }
            set { _lstInsertionPath = value; }
        }

        [LocalizedDisplayName("PropertyGridAbstractAddCommandItemDisplayNameAttributeInsertionPosition"), LocalizedDescription("PropertyGridAbstractAddCommandItemDescriptionAttributeInsertionPosition")]
        [TypeConverter(typeof(CommandInsertionPositionConverter))]
        [Browsable(true)]
        [Mandatory(MandatoryCheckType.Null)]
        public virtual ICommandInsertionPosition InsertionPosition
        {
            get { return _insertionPosition; }
            // The setter casts to the concrete CommandInsertionPosition, so assigning any other
            // ICommandInsertionPosition implementation throws InvalidCastException; null passes
            // through.
            set { _insertionPosition = (CommandInsertionPosition)value; }
        }

        [LocalizedDisplayName("PropertyGridAbstractAddCommandItemDisplayNameAttributeBeginGroup"), LocalizedDescription("PropertyGridAbstractAddCommandItemDescriptionAttributeBeginGroup")]
        [Browsable(true)]
        public bool BeginGroup
        {
            get { return _bBeginGroup; }
            set { _bBeginGroup = value; }
        }

        public override string GetDataId(IPackageInstallationContext context)
        {
            // With a null call-data value string.Format writes an empty segment, giving for
            // example "Command=<guid>;Profile=P1;User=".
            return string.Format("Command={0};Profile={1};User={2}",
                CommandGuid.ToString(), context.CurrentTargetProfile, context.CurrentCallDataValue);
        }

        public override string GetSourceChecksum(IPackageInstallationContext context)
        {
            // Returns a fixed value, so the source checksum is identical for every command item
            // and every context.
            return "1";
        }

        public String[] GetCallDataValues()
        {
            // The result has one entry more than the user list: with two users the array holds
            // three, and the last one is null.
            String[] callDataValues = Common.EnumerateUsers();

            // Include callDataValue == null, corresponds to Developer Mode.
            Array.Resize<String>(ref callDataValues, callDataValues.Length + 1);
            callDataValues[callDataValues.Length - 1] = null;

            return callDataValues;
        }

        /// <summary>
        /// Both element and package are required; the package supplies the string table for
        /// localized InsertionPath text and is handed to InsertionPath2 parsing.
        /// </summary>
        protected AbstractAddCommandItem(IEnvironment env, XmlElement element, bool bSupportsInsertionPath2,  Package package)
            : base(env)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            if (package == null)
                throw new ArgumentNullException("package");

            // The allowed child set depends on the flag; with it off, an InsertionPath2 element is
            // rejected by the check.
            if (bSupportsInsertionPath2)
            {
                XmlHelper.CheckAllowedElementsNoAttributes(element, 
                    "Command", "InsertionPath", "InsertionPath2", "InsertionPosition", "BeginGroup", "Annotation");
            }
            else
            {
                XmlHelper.CheckAllowedElementsNoAttributes(element, 
                    "Command", "InsertionPath", "InsertionPosition", "BeginGroup", "Annotation");
            }

            _commandGuid = XmlHelper.GetRequiredGuidElement(element, "Command");

            // When InsertionPath2 is supported and present it wins: InsertionPath is then not read
            // at all and the localized path stays null. InsertionPath is required only when
            // InsertionPath2 is absent or unsupported.
            if (bSupportsInsertionPath2)
            {
                XmlElement insertionPath2Element = XmlHelper.GetOptionalSingleElement(element, "InsertionPath2");
                if (insertionPath2Element != null)
                {
                    _insertionPath2 = new InsertionPath(insertionPath2Element, package);
                }
                else
                {
                    _lstInsertionPath = XmlHelper.GetRequiredLocalizedStringElement(element, "InsertionPath", package.StringTable);
                }
            }
            else
            {
                _lstInsertionPath = XmlHelper.GetRequiredLocalizedStringElement(element, "InsertionPath", package.StringTable);
            }
            // InsertionPosition is required and may contain only Where and Command children before
            // it is parsed.
            XmlElement insertionPositionElement = XmlHelper.GetRequiredSingleElement(element, "InsertionPosition");
            XmlHelper.CheckAllowedElementsNoAttributes(insertionPositionElement, 
                "Where", "Command");
            _insertionPosition = new CommandInsertionPosition(insertionPositionElement);

            // Annotation goes to the inherited annotation field; BeginGroup defaults to false when
            // the element is missing.
            _stAnnotation = XmlHelper.GetOptionalStringElement(element, "Annotation");
            _bBeginGroup = XmlHelper.GetOptionalBoolElement(element, "BeginGroup", false);
        }

        //! Used by Deserialize only
        protected AbstractAddCommandItem()
        {
            // Gives a deserialized item a non-null insertion position, with NoMatch and an empty
            // GUID, right after construction.
            _insertionPosition = new CommandInsertionPosition(Where.NoMatch, Guid.Empty);
        }

        private Guid _commandGuid;
        private ILocalizedString _lstInsertionPath;
        /// <summary>
        /// Protected so subclasses can read the parsed InsertionPath2; it stays null unless the
        /// constructor found that element.
        /// </summary>
        protected IInsertionPath _insertionPath2;
        private CommandInsertionPosition _insertionPosition;
        private bool _bBeginGroup;
    }
}
