/*
 * Turns the provider entries collected by the base class into generated code and diagnostics.
 * After Fill has populated the element-to-provider map, PutCode builds one function block per
 * entry and adds it to the language model. Each block has a single ElementCall method whose
 * declaration and body text come from the element's provider. ErrorStatements separately converts
 * the errors gathered during Fill into error message statements. A failure while building one
 * block yields a placeholder block carrying an error message, so the remaining entries are still
 * generated.
 */
using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.VisualElem;


namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{

    internal class ComplexElementInitialization : ComplexElementInitialization_Base
    {
        #region error functions

        /// <summary>
        /// Wraps each recorded error, in recording order, as an error message statement at its
        /// stored source position inside one sequence; with no errors the returned sequence is
        /// empty.
        /// </summary>
        internal IStatement ErrorStatements(LanguageModelHelper lmHelp)
        {
            Debug.Assert(lmHelp != null, "lmHelp != null");

            ISequenceStatement2 resultingStatement = lmHelp.Builder.CreateSequenceStatement(null);
            foreach (System.Collections.Generic.KeyValuePair<string, long> err in _errors)
            {
                resultingStatement.AddStatement(lmHelp.CreateMessageStatement(err.Key, Core.Messages.Severity.Error, err.Value, true));
            }

            return resultingStatement;
        }

        #endregion error functions

        #region code gen

        public void PutCode(CodeGenContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            // Throws InvalidOperationException when Fill has not run, because the map would
            // otherwise still be empty and no blocks would be produced.
            CheckFilled();

            foreach(System.Collections.Generic.KeyValuePair<Guid, ProviderEntry> kvp in _elemGuid2Provider)
            {
                FunctionBlock fb = CreateElementProviderCode(context, kvp.Value);
                fb.AddToLanguageModel(context.LMHelp.Builder, context.LMHelp.LanguageModel, context.OmitUpToDateCheck);

            }
        }

        private FunctionBlock CreateElementProviderCode(CodeGenContext context, ProviderEntry entry)
        {
            try
            {
                Debug.Assert(context != null, "context != null");
                Debug.Assert(entry != null, "entry != null");

                IComplexElementInitializationProvider provider = entry.Provider;
                string stFb = entry.FbName;

                Debug.Assert(provider != null, "provider != null");
                Debug.Assert(stFb != null, "stFb != null");


                // The provider is initialized with the visualization's meta object before it is
                // asked for any declaration or implementation text.
                entry.AssureInitialized(context.VisualObject.MetaObject, true);



                VisualSourcePosition vsp = VisualSourcePosition.GetCompilePositionForElement(entry.ElementIndexOrID);
                vsp.VisuInitMethod = true;

                string stFbDecl = provider.GenerateInitFbDeclaration();
                FunctionBlock fb = (FunctionBlock)POUFactory.CreatePOUFromDeclarationSnippet(context.LMHelp.Builder, stFbDecl, false);

                if (context.InterfaceInfo != null)
                {
                    // When interface information exists, its redirection variables are declared in
                    // the block as well.
                    fb.DeclareVariables(context.InterfaceInfo.VariablesForInterfaceRedirection);
                }
                string stMethodDecl = provider.GenerateInitFbInitializeDeclaration("ElementCall", false);
                Method m = (Method)POUFactory.CreatePOUFromDeclarationSnippet(context.LMHelp.Builder, stMethodDecl, true);
                string stMethodImpl = vsp.PositionPragma + provider.GenerateInitFbInitializeImplementation("ElementCall", false);
                ISequenceStatement2 impl = context.LMHelp.Builder.ParseSTSnippet(stMethodImpl, true);

                Guid fbGuid, methodGuid;
                entry.GetLMGuids(out fbGuid, out methodGuid);
                // lm guids have to be set, to be resistant against
                // async changes of the contents
                fb.LanguageModelGuid = fbGuid;
                // Messages for both the block and its method are attached to the visualization
                // object rather than to the element.
                fb.MessageGuid = context.VisualObject.MetaObject.ObjectGuid;

                fb.Name = stFb;
                m.LanguageModelGuid = methodGuid;
                m.MessageGuid = context.VisualObject.MetaObject.ObjectGuid;
                m.Name = "ElementCall";
                m.Implementation = impl;

                fb.AddMethod(m);

                // Online change is inhibited only for blocks generated for elements named Trace.
                fb.InhibitOnlineChange = (entry.VisuElem.ElementName == "Trace");
                return fb;
            }
            catch (System.Exception ex)
            {
                // Any exception from the steps above ends here. The fallback block keeps the
                // entry's name and language-model guid, and its body reports the exception message
                // as an internal error, so code generation goes on for the other entries.
                Guid fbGuid, methodGuid;
                entry.GetLMGuids(out fbGuid, out methodGuid);

                FunctionBlock fb = new FunctionBlock(entry.FbName);
                fb.LanguageModelGuid = fbGuid;
                fb.MessageGuid = context.VisualObject.MetaObject.ObjectGuid;
                fb.AssureImplementation(context.LMHelp.Builder);
                fb.Implementation.AddStatement(context.LMHelp.CreateMessageStatement("Internal Error (ComplexElemInit): " + ex.Message, Core.Messages.Severity.Error, false));
                return fb;
            }
        }
 
        #endregion code gen
    }
}
