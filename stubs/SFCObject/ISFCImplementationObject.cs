// Part of the stand-in for the platform: the SFC body of a POU (part 117 implements it), its element
// factory and its properties (the SFC flags and build options of the chart).
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.SFCObject
{
    public interface ISFCImplementationObject : IImplementationObject
    {
        ISFCSegment Root { get; }

        /// <summary>Adds the chart's default attribute categories and attributes (before a chart is read into it).</summary>
        void AddCategoriesAndAttributes();

        long IDVOID { get; }

        ISFCItem FindItem(long nId);

        ISFCElement GetElement(ISFCItem item);

        ISFCElement GetElement(long id);

        string GetElementPath(ISFCElement element, string stPath, string stDevider);

        ISFCAttributeCategory GetCategory(Guid guidCategory);

        ISFCAttributeDescription GetAttributeDescription(Guid attribute);

        event SFCElementEventHandler ElementAdded;

        event SFCElementEventHandler ElementRemoved;

        event SFCItemIdChangedEventHandler ItemIdChanged;

        event SFCAttributeValueChangedEventHandler AttributeValueChanged;
    }

    public interface ISFCImplementationObject2 : ISFCImplementationObject
    {
        bool CalcActiveTransOnly { get; }
    }

    public interface ISFCElementFactory
    {
        ISFCStep CreateStep();

        ISFCTransition CreateTransition();

        ISFCSegment CreateSegment();

        ISFCBranch CreateBranch();

        ISFCJump CreateJump();

        ISFCMacro CreateMacro();

        ISFCActionAssociation CreateActionAssociation();
    }

    public interface ISFCElementFactory2 : ISFCElementFactory
    {
        ISFCElement[] ClassElements { get; }

        string GetElementClassKey(ISFCElement element);

        string GetElementClassName(ISFCElement element);

        Icon GetElementClassIcon(ISFCElement element);
    }

    public interface ISFCProperty : IObjectProperty
    {
        ISFCPropertyFlagData GetFlagData(Flags flag);

        bool UseDefaults { get; set; }

        bool CalcActiveTransOnly { get; set; }
    }

    public interface ISFCProperty2 : ISFCProperty
    {
        void AssignFlagPropertiesFrom(ISFCProperty source);
    }

    public interface ISFCPropertyFlagData : IGenericObject
    {
        bool Use { get; set; }

        bool Declare { get; set; }

        void AssignFrom(ISFCPropertyFlagData source);
    }
}
