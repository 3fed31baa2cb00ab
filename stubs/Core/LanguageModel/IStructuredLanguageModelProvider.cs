// Part of the stand-in for the platform: the structured language model (compilers from 3.5.1.0 on):
// a builder that the compiler hands to the objects, the model and its POUs that they build with it,
// and the objects and embedded objects that give their parts in this form.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    /// <summary>The language model of one object, as a builder made it.</summary>
    public interface ILanguageModel
    {
        void AddPou(ILMPOU pou);
    }

    /// <summary>A POU of a structured language model.</summary>
    public interface ILMPOU
    {
        Guid POUGuid { get; set; }

        Guid ParentObjectGuid { get; set; }

        /// <summary>The declarations.</summary>
        ISequenceStatement Interface { get; set; }

        ISequenceStatement Body { get; set; }
    }

    public interface ILanguageModelBuilder
    {
        /// <summary>An empty sequence to which statements are added.</summary>
        ISequenceStatement CreateSequenceStatement(ISourcePosition position);

        ILanguageModel CreateLanguageModel(Guid guid1, Guid guid2, Guid objectGuid, string stLibraryId);

        ILMPOU CreatePou(string stName, Guid objectGuid);
    }

    public interface ILanguageModelBuilder3 : ILanguageModelBuilder
    {

        /// <summary>The declarations of the text; bImplicit for declarations that the object adds itself.</summary>
        ISequenceStatement ParseInterfaceSnippet(string stText, bool bImplicit);

        ISequenceStatement ParseSTSnippet(string stText, bool bImplicit);

        /// <summary>The pragma statement {stPragma} (e.g. attribute 'no_check').</summary>
        IStatement CreatePragmaStatement2(ISourcePosition position, string stPragma);
    }

    public interface IStructuredLanguageModelProvider : ILanguageModelProvider
    {
        /// <summary>The object's language model, null where the builder or the compiler version is too old.</summary>
        ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder builder);
    }

    /// <summary>The out form of the declaration snippet; IStructuredLanguageModelSnippetProvider has the ref form.</summary>
    public interface IStructuredLanguageModelSnippetProviderBase
    {
        ISequenceStatement GetStructuredDeclarationSnippet(ILanguageModelBuilder3 builder, out Operator pouKind, out string stName);
    }

    /// <summary>An embedded object that gives its parts as statements.</summary>
    public interface IStructuredLanguageModelSnippetProvider : IStructuredLanguageModelSnippetProviderBase
    {
        ISequenceStatement GetStructuredDeclarationSnippet(ILanguageModelBuilder3 builder, ref Operator pouKind, ref string stName);

        ISequenceStatement GetStructuredImplementationSnippet(ILanguageModelBuilder3 builder);
    }

    /// <summary>A child object that declares something in its parent (a property), as statements.</summary>
    public interface IStructuredImplicitDeclarationSnippetProvider
    {
        ISequenceStatement GetStructuredImplicitDeclarationSnippet(ILanguageModelBuilder3 builder);
    }
}
