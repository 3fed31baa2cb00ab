// Part of the stand-in for the platform: the language model utilities (system instance) and their
// compile utilities (expressions parsed and typed in a POU, address infos made).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ICompileUtilities
    {
        /// <summary>The expression typed in the scope of the signature of the application, null with messages where it has errors.</summary>
        IExpression ParseAndTypifyExpression(Guid applicationGuid, string stExpression, int nSignatureId, out IEnumerable<IMessage> messages);

        IAddressInfoCreator CreateAddressInfoCreator();
    }

    public interface ILanguageModelUtilities
    {
        PELTELOR.ElreVia.LanguageModelUtilities.IPreCompileUtilities PreCompileUtils { get; }
    }

    public interface ILanguageModelUtilities2 : ILanguageModelUtilities
    {
        ICompileUtilities CompileUtils { get; }
    }
}
