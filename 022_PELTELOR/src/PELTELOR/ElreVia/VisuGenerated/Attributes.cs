/*
 * Holds string constants used as attribute names and attribute values for generated visualization
 * code, grouped into nested classes by topic: flag handling, type and size assignment, text
 * allocation, editor types and generated-visu markers. The abstract classes with protected
 * constructors and the static classes hold only constants, so callers refer to them by name and
 * never create instances. Only the two helpers in GeneratedVisuAttributes compute anything; they
 * build attribute names from a prefix and a number.
 */
using System;
using System.ComponentModel.Design;

namespace PELTELOR.ElreVia.VisuGenerated
{
    abstract class Attributes
    {
        public const string Input = "Input";
        public const string MultipleUsage = "MultipleUsage";
        public const string InputEvent = "InputEvent";
        /// <summary>
        /// The stored text differs from the member name here and for EventTargetMethod,
        /// EditableChilds, VisibleChilds and NestedElementsList, so code comparing against
        /// attribute text must use the constant's value, not its name.
        /// </summary>
        public const string EventTargetMethodObsolete = "EventSink";
        public const string EventTargetMethod = "EventSink2";
        public const string OwningElement = "OwningElement";
        public const string BitOffsetNode = "BitOffsetNode";
        public const string ComplexElementInitProvider = "ComplexElementInitProvider";
        public const string OmitAssign = "OmitAssign";
        public const string AddressAssign = "AddressAssign";
        public const string OnlyVarAccess = "OnlyVarAccess";
        public const string ExactType = "ExactType";
        public const string AllocateText = "AllocateText";
        public const string IgnoreOffline = "IgnoreOffline";
        public const string DataServerInstance = "DataServerInstance";
        public const string DataServerImage = "DataServerImage";
        public const string Editable = "Editable";
        public const string EditableChilds = "EditableChildren";
        public const string Visible = "Visible";
        public const string VisibleChilds = "VisibleChildren";
        public const string VisuBlobInit = "VisuBlobInit";
        public const string PreventBlobInitRec = "PreventBlobInitRec";
        public const string ParameterStringOf = "ParameterStringOf";
        public const string NestedElementsList = "ChildElementsList";
        public const string EditorType = "EditorType";

        protected Attributes()
        {
        }

        public abstract class FlagHandling
        {
            public const string Value = "FlagValue";
            public const string Base = "FlagBase";
            public const string Variable = "FlagVariable";
            public const string Offset = "FlagOffset";

            protected FlagHandling()
            {
            }
        }

        public abstract class TypeAssignment
        {
            public const string Source = "TypeAssignSource";
            public const string Destination = "TypeAssignDest";
            public const string UseSystemTypeClass = "TypeAssignUseSystemTypeClass";
            protected TypeAssignment()
            {
            }
        }
		
				public abstract class SizeAssignment
        {
            public const string Source = "SizeAssignSource";
            public const string Destination = "SizeAssignDest";
            protected SizeAssignment()
            {
            }
        }

        public abstract class AllocateTextValues
        {
            public const string AllocateString = "String";
            public const string AllocateWString = "WString";

            protected AllocateTextValues()
            {
            }
        }
        
        /// <summary>
        /// These keys are lowercase with a visuattr_ prefix, unlike the other constants in this
        /// class.
        /// </summary>
        public static class GeneratedVisuAttributes
        {
          public const string HasInterfaceChecksum = "visuattr_hasinterfacechecksum";
          public const string EmptyInterface = "visuattr_emptyinterface";
          public const string InterfaceChecksum_Prefix = "visuattr_interfacechecksum_";
          public const string HasProfileCompatibilityAttribute = "visuattr_hasprofilecompatibility";

          /// <summary>
          /// The sign is dropped before formatting, so -42 and 42 both give
          /// "visuattr_interfacechecksum_42"; Math.Abs throws OverflowException for long.MinValue.
          /// </summary>
          public static string GetInterfaceChecksumAttribute(long lChecksum)
          {
            return string.Format("{0}{1}", InterfaceChecksum_Prefix, Math.Abs(lChecksum));
          }

          public static string GetProfileCompatibilityAttribute(long lProfileCompatibilityId)
          {
            // The number is appended straight after the marker with no separator, so 7 gives
            // "visuattr_hasprofilecompatibility7"; the sign is dropped the same way as in the
            // checksum helper.
            return string.Format("{0}{1}", HasProfileCompatibilityAttribute, Math.Abs(lProfileCompatibilityId));
          }
        }

        public static class EditorTypeValues
        {
            public const string Color = "Color";
            public const string Font = "Font";
            public const string GradientColor = "GradientColor";
        }
    }
}
