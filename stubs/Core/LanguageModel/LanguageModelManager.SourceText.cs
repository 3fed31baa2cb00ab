// Part of the stand-in for the platform: what the language model manager finds at a position of an object's
// text (FindExpressionAtSourcePosition): the stand-in's statement is the line there, its identifier the word there;
// and the signatures of a name (FindSignaturesByName).
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public partial class LanguageModelManager
    {
        private IExprement FindSourceText(ISourcePosition position, WhatToFind whatToFind, ref IPreCompileContext context)
        {
            ISourcePosition2 position2 = position as ISourcePosition2;
            IObjectManager objectManager = SystemInstances.ObjectMgr;
            if (position2 == null || objectManager == null)
                return null;
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                if (!objectManager.ExistsObject(project.Handle, position2.ObjectGuid))
                    continue;
                IObject obj = objectManager.GetObjectToRead(project.Handle, position2.ObjectGuid).Object;
                foreach (IEmbeddedObject embedded in obj.EmbeddedObjects ?? new IEmbeddedObject[0])
                {
                    ITextDocument document = embedded is STObject.ISTImplementationObject ? ((STObject.ISTImplementationObject)embedded).TextDocument
                        : embedded is VarDeclObject.ITextVarDeclObject ? ((VarDeclObject.ITextVarDeclObject)embedded).TextDocument : null;
                    int nLine = document != null ? document.FindLineById(position.Position) : -1;
                    if (nLine < 0)
                        continue;
                    string stText = document.GetLineText(nLine);
                    if (whatToFind == WhatToFind.IDENTIFIER && position.Length == 0)
                    {
                        // The word around the offset.
                        int nStart = Math.Min(Math.Max((int)position.PositionOffset, 0), stText.Length);
                        int nEnd = nStart;
                        while (nStart > 0 && IsWordChar(stText[nStart - 1]))
                            nStart--;
                        while (nEnd < stText.Length && IsWordChar(stText[nEnd]))
                            nEnd++;
                        stText = stText.Substring(nStart, nEnd - nStart);
                    }
                    else if (position.Length > 0)
                        stText = stText.Substring(Math.Min((int)position.PositionOffset, stText.Length), Math.Min(position.Length, Math.Max(0, stText.Length - position.PositionOffset)));
                    stText = stText.Trim();
                    if (stText.Length == 0)
                        return null;
                    context = GetPrecompileContext(ApplicationOf(project.Handle, position2.ObjectGuid));
                    return new SourceText(stText);
                }
            }
            return null;
        }

        /// <summary>The top level signatures of the name in the context of the object's application.</summary>
        public ISignature[] FindSignaturesByName(int nProjectHandle, Guid objectGuid, string stName)
        {
            return FindSignaturesByName(nProjectHandle, ApplicationOf(nProjectHandle, objectGuid), objectGuid, stName);
        }

        public ISignature[] FindSignaturesByName(int nProjectHandle, Guid applicationGuid, Guid objectGuid, string stName)
        {
            return PreCompileContext.Build(applicationGuid).FindSignature(stName);
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        /// <summary>The text of a statement or identifier, as it stands.</summary>
        private class SourceText : ParseTreeElement
        {
            private readonly string _stText;

            internal SourceText(string stText)
            {
                _stText = stText;
            }

            public override string ToString()
            {
                return _stText;
            }
        }
    }
}
