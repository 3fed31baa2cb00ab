// Part of the stand-in for the platform: the CFC language object, which no part holds: its
// implementation object {32D3375E-...} and the element, pin, text and connection types created by
// GUID. They hold what the PLCopenXML import writes into them, so CFC bodies export and import.
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.CFCObject
{
    [TypeGuid("{32D3375E-C010-41e2-9E43-B2FBF4F2B374}")]
    [StorageVersion("3.3.0.0")]
    public class CFCImplementationObject : GenericObject2, ICFCImplementationObject
    {
        [DefaultSerialization("Items")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private ArrayList _items = new ArrayList();

        private IObject _ownerObject;

        public IList Items
        {
            get { return _items; }
        }

        public ICFCItem Find(long nId)
        {
            foreach (ICFCItem item in _items)
            {
                if (item.Id == nId)
                    return item;
                ICFCElement element = item as ICFCElement;
                if (element != null)
                {
                    foreach (ICFCItem pin in element.Inputs)
                        if (pin.Id == nId)
                            return pin;
                    foreach (ICFCItem pin in element.Outputs)
                        if (pin.Id == nId)
                            return pin;
                }
            }
            return null;
        }

        public long GetExecutionOrder(ICFCItem item)
        {
            long nOrder = 0;
            foreach (ICFCItem other in _items)
            {
                if (other == item)
                    return nOrder;
                if (other is ICFCElement)
                    nOrder++;
            }
            return -1;
        }

        public void Accept(ICFCItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        public IObject OwnerObject
        {
            get { return _ownerObject; }
            set { _ownerObject = value; }
        }

        public string GetPositionText(long nPosition)
        {
            return null;
        }

        public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
        {
            return null;
        }

        public string GetDeclarationSnippet()
        {
            return null;
        }

        public string GetImplementationSnippet()
        {
            return null;
        }
    }

    /// <summary>An item with a unique id and its bounds.</summary>
    public abstract class CFCItem : GenericObject2, ICFCItem
    {
        private static long s_nLastId;

        [DefaultSerialization("Id")]
        [StorageVersion("3.3.0.0")]
        private long _nId = Interlocked.Increment(ref s_nLastId);

        [DefaultSerialization("Bounds")]
        [StorageVersion("3.3.0.0")]
        private int[] _bounds = new int[4];

        public long Id
        {
            get { return _nId; }
        }

        public Rectangle Bounds
        {
            get { return new Rectangle(_bounds[0], _bounds[1], _bounds[2], _bounds[3]); }
            set { _bounds = new[] { value.X, value.Y, value.Width, value.Height }; }
        }

        public abstract void Accept(ICFCItemVisitor visitor);
    }

    public abstract class CFCElement : CFCItem, ICFCElement
    {
        [DefaultSerialization("Inputs")]
        [StorageVersion("3.3.0.0")]
        private ArrayList _inputs = new ArrayList();

        [DefaultSerialization("Outputs")]
        [StorageVersion("3.3.0.0")]
        private ArrayList _outputs = new ArrayList();

        [DefaultSerialization("Texts")]
        [StorageVersion("3.3.0.0")]
        private ArrayList _texts = new ArrayList();

        [DefaultSerialization("KindOfCall")]
        [StorageVersion("3.3.0.0")]
        private int _nKindOfCall;

        [DefaultSerialization("EnEno")]
        [StorageVersion("3.3.0.0")]
        private bool _bEnEno;

        public IList Inputs
        {
            get { return _inputs; }
        }

        public IList Outputs
        {
            get { return _outputs; }
        }

        public IList Texts
        {
            get { return _texts; }
        }

        public KindOfCall KindOfCall
        {
            get { return (KindOfCall)_nKindOfCall; }
            set { _nKindOfCall = (int)value; }
        }

        public bool EnEno
        {
            get { return _bEnEno; }
            set { _bEnEno = value; }
        }

        public override void Accept(ICFCItemVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    [TypeGuid("{F5BECF35-B1F3-4274-B411-81D4B63A1516}")]
    [StorageVersion("3.3.0.0")]
    public class CFCBoxElement : CFCElement { }

    [TypeGuid("{3487D131-7FD4-48ac-9E99-9E275C3B8FF8}")]
    [StorageVersion("3.3.0.0")]
    public class CFCCommentElement : CFCElement { }

    [TypeGuid("{A4751422-6E5B-4ae2-A4E0-8FFF1ADC15A8}")]
    [StorageVersion("3.3.0.0")]
    public class CFCComposerElement : CFCElement { }

    [TypeGuid("{D51129F5-DF27-4886-99D1-C564D2E2C1F6}")]
    [StorageVersion("3.3.0.0")]
    public class CFCInputElement : CFCElement { }

    [TypeGuid("{404FA8FC-32E0-49d9-B784-1152D85CE7B3}")]
    [StorageVersion("3.3.0.0")]
    public class CFCJumpElement : CFCElement { }

    [TypeGuid("{0ED44292-0B2C-49ee-B8BF-907DDCA2ABD0}")]
    [StorageVersion("3.3.0.0")]
    public class CFCLabelElement : CFCElement { }

    [TypeGuid("{8D9E2B78-3EFE-4fe4-8160-F3A7381DDD8F}")]
    [StorageVersion("3.3.0.0")]
    public class CFCOutputElement : CFCElement { }

    [TypeGuid("{B3224749-F9D1-4135-A0DB-010F406D1105}")]
    [StorageVersion("3.3.0.0")]
    public class CFCReturnElement : CFCElement { }

    [TypeGuid("{F7F87748-4E00-446f-A611-911D09BA7BCC}")]
    [StorageVersion("3.3.0.0")]
    public class CFCSelectorElement : CFCElement { }

    [TypeGuid("{9E94943E-4951-4DA7-A4E2-1F1BB71A6228}")]
    [StorageVersion("3.3.0.0")]
    public class CFCSinkConnectionMarkElement : CFCElement { }

    [TypeGuid("{CFA51168-A508-4D4F-A62D-D65BD44A895B}")]
    [StorageVersion("3.3.0.0")]
    public class CFCSourceConnectionMarkElement : CFCElement { }

    public abstract class CFCPin : CFCItem, ICFCPin
    {
        [DefaultSerialization("Negated")]
        [StorageVersion("3.3.0.0")]
        private bool _bNegated;

        [DefaultSerialization("SetReset")]
        [StorageVersion("3.3.0.0")]
        private int _nSetReset;

        public abstract PinDirection Direction { get; }

        public bool Negated
        {
            get { return _bNegated; }
            set { _bNegated = value; }
        }

        public virtual bool HasSetReset
        {
            get { return false; }
        }

        public SetReset SetReset
        {
            get { return (SetReset)_nSetReset; }
            set { _nSetReset = (int)value; }
        }

        public override void Accept(ICFCItemVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    [TypeGuid("{C994F6E0-311A-4a1c-BC38-75FE34892406}")]
    [StorageVersion("3.3.0.0")]
    public class CFCInputPin : CFCPin
    {
        public override PinDirection Direction
        {
            get { return PinDirection.In; }
        }
    }

    [TypeGuid("{5C3476A8-05C5-430e-861C-9CFA51D68CA8}")]
    [StorageVersion("3.3.0.0")]
    public class CFCInputPinWithSetReset : CFCInputPin
    {
        public override bool HasSetReset
        {
            get { return true; }
        }
    }

    [TypeGuid("{1570565E-4CD5-490e-9211-F9985790D5DB}")]
    [StorageVersion("3.3.0.0")]
    public class CFCInOutPin : CFCPin
    {
        public override PinDirection Direction
        {
            get { return PinDirection.InOut; }
        }
    }

    [TypeGuid("{65582D84-CF18-4ca0-BE59-BF5A3D00B8F8}")]
    [StorageVersion("3.3.0.0")]
    public class CFCOutputPin : CFCPin
    {
        public override PinDirection Direction
        {
            get { return PinDirection.Out; }
        }
    }

    [TypeGuid("{72F2B13F-5349-4a8a-BBE6-2BCCF3F42179}")]
    [StorageVersion("3.3.0.0")]
    public class CFCText : CFCItem, ICFCText
    {
        [DefaultSerialization("Text")]
        [StorageVersion("3.3.0.0")]
        private string _stText = string.Empty;

        [DefaultSerialization("Modifiable")]
        [StorageVersion("3.3.0.0")]
        private bool _bModifiable;

        public string Text
        {
            get { return _stText; }
            set { _stText = value; }
        }

        public bool Modifiable
        {
            get { return _bModifiable; }
            set { _bModifiable = value; }
        }

        public override void Accept(ICFCItemVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    [TypeGuid("{FFF1E223-4C07-403a-8F65-EE9035C0AD4D}")]
    [StorageVersion("3.3.0.0")]
    public class CFCReturnText : CFCText { }

    [TypeGuid("{16471219-97CE-4580-8682-E60492A6D970}")]
    [StorageVersion("3.3.0.0")]
    public class CFCParameter : CFCItem, ICFCParameter
    {
        public override void Accept(ICFCItemVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>A line from an output pin to an input pin (or to a connector's own end).</summary>
    [TypeGuid("{5AE2E111-ECFF-4a21-B647-2D4DA63F8DB7}")]
    [StorageVersion("3.3.0.0")]
    public class CFCConnection : CFCItem, ICFCConnection
    {
        [DefaultSerialization("SourcePin")]
        [StorageVersion("3.3.0.0")]
        private CFCPin _sourcePin;

        [DefaultSerialization("DestinationPin")]
        [StorageVersion("3.3.0.0")]
        private CFCPin _destinationPin;

        public ICFCPin SourcePin
        {
            get { return _sourcePin; }
            set { _sourcePin = (CFCPin)value; }
        }

        public ICFCPin DestinationPin
        {
            get { return _destinationPin; }
            set { _destinationPin = (CFCPin)value; }
        }

        public long SourcePinId
        {
            get { return _sourcePin != null ? _sourcePin.Id : -1; }
        }

        public long DestinationPinId
        {
            get { return _destinationPin != null ? _destinationPin.Id : -1; }
        }

        public override void Accept(ICFCItemVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
