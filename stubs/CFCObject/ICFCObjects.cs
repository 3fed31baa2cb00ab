// Part of the stand-in for the platform: the interfaces of the CFC language object (its
// implementation, elements, pins, texts and connections), which no part holds; PLCopenXML (part 002)
// reads and writes CFC bodies through them.
using System.Collections;
using System.Drawing;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.CFCObject
{
    /// <summary>The kinds of calls of a CFC box.</summary>
    public enum KindOfCall
    {
        None,
        Base,
        Function,
        FunctionBlock,
        FunctionBlockAction,
        LocalAction,
        LocalMethod,
        Method,
        Operator,
        Program,
        ProgramAction,
        none = None
    }

    public enum PinDirection
    {
        In,
        Out,
        InOut
    }

    public enum SetReset
    {
        None,
        Set,
        Reset
    }

    /// <summary>An item of a CFC chart: element, pin, text, connection or parameter.</summary>
    public interface ICFCItem
    {
        long Id { get; }
        Rectangle Bounds { get; set; }
        void Accept(ICFCItemVisitor visitor);
    }

    /// <summary>A box, input, output, label, jump, return, comment or composer/selector element.</summary>
    public interface ICFCElement : ICFCItem
    {
        /// <summary>The input and in-out pins.</summary>
        IList Inputs { get; }
        /// <summary>The output pins.</summary>
        IList Outputs { get; }
        /// <summary>The texts: the element's own first, then a text a pin, inputs before outputs.</summary>
        IList Texts { get; }
        KindOfCall KindOfCall { get; set; }
        bool EnEno { get; set; }
    }

    public interface ICFCPin : ICFCItem
    {
        PinDirection Direction { get; }
        bool Negated { get; set; }
        bool HasSetReset { get; }
        SetReset SetReset { get; set; }
    }

    public interface ICFCText : ICFCItem
    {
        string Text { get; set; }
        bool Modifiable { get; set; }
    }

    public interface ICFCConnection : ICFCItem
    {
        ICFCPin SourcePin { get; set; }
        ICFCPin DestinationPin { get; set; }
        long SourcePinId { get; }
        long DestinationPinId { get; }
    }

    public interface ICFCParameter : ICFCItem
    {
    }

    /// <summary>A CFC body that is laid out on pages.</summary>
    public interface ICFCSupportsPages
    {
    }

    /// <summary>The body of a POU in CFC: its items, in execution order.</summary>
    public interface ICFCImplementationObject : IImplementationObject
    {
        IList Items { get; }
        ICFCItem Find(long nId);
        /// <summary>The position of the element among the chart's elements (0 first).</summary>
        long GetExecutionOrder(ICFCItem item);
        void Accept(ICFCItemVisitor visitor);
    }

    public interface ICFCItemVisitor
    {
        void Visit(ICFCImplementationObject impl);
        void Visit(ICFCElement item);
        void Visit(ICFCText item);
        void Visit(ICFCPin item);
        void Visit(ICFCConnection item);
        void Visit(ICFCParameter item);
    }
}
