// Part of the stand-in for the platform: the language model manager, the system instance behind
// SystemInstances.LanguageModelMgr. Its scanner and literal converters work on IEC text; it
// compiles nothing, so it has no signatures and no compile contexts.
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    [SystemInterface("PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelManager")]
    [TypeGuid("{5C0B8E1A-3F47-4D2B-9A61-2E7C4D8B9F10}")]
    public class LanguageModelManager : ILanguageModelManager17
    {
        public ISignature FindSignature(Guid objectGuid, out IPreCompileContext context)
        {
            context = null;
            return null;
        }

        /// <summary>bVerbose has no effect on the stand-in's tokens.</summary>
        public IScanner CreateScanner(string stText, bool bVerbose, bool bWithComments, bool bWithWhitespaces, bool bWithPragmas)
        {
            return new IecScanner(stText, bWithComments, bWithWhitespaces, bWithPragmas);
        }

        public ICompileContext GetCompileContext(Guid applicationGuid)
        {
            return null;
        }

        public ICompileContext GetReferenceContextIfAvailable(Guid applicationGuid)
        {
            return null;
        }

        /// <summary>Never raised: nothing is compiled.</summary>
        public event CompileEventHandler AfterCompile;

        /// <summary>Nothing is compiled, so there is no expression at any position.</summary>
        public IExprement FindExpressionAtSourcePosition(ISourcePosition position, WhatToFind whatToFind, ref IPreCompileContext context)
        {
            return null;
        }

        public IConverterFromIEC GetConverterFromIEC()
        {
            return new IecLiteralConverter(DisplayMode.Decimal);
        }

        public IConverterToIEC GetConverterToIEC(bool bOption1, bool bOption2, DisplayMode displayMode)
        {
            return new IecLiteralConverter(displayMode);
        }

        /// <summary>Never raised: nothing is compiled.</summary>
        public event CompileEventHandler BeforeCompile;

        /// <summary>Never raised: no libraries are loaded into a language model.</summary>
        public event EventHandler AfterLazyLibraryLoad;

        /// <summary>The stand-in keeps no language model (nothing is compiled from it), so the models
        /// that objects put and remove, and the requests of rebuilds and download contexts, change nothing.</summary>
        public void PutLanguageModel(ILanguageModelProvider languageModelProvider, bool bLast)
        {
        }

        public void RemoveLanguageModelOfObject(int nProjectHandle, Guid objectGuid)
        {
        }

        public void ForceRebuildAll(Guid applicationGuid)
        {
        }

        public void ClearDownloadContext(Guid applicationGuid)
        {
        }

        public IPreCompileContext GetPrecompileContext(Guid applicationGuid)
        {
            return null;
        }

        public string GetApplicationNameByGuid(Guid applicationGuid)
        {
            return null;
        }

        public ISignature[] AllPrecompiledSignatures(bool bWithLibraries, bool bWithImplicit)
        {
            return new ISignature[0];
        }

        public IPreCompileContext[] LibraryContexts
        {
            get { return new IPreCompileContext[0]; }
        }

        public ITypeInfo TypeInfo
        {
            get { return null; }
        }

        public int PendingLibrariesInLoadQueue
        {
            get { return 0; }
        }

        /// <summary>The object or one of its parents has the build property "exclude from build".</summary>
        public bool IsExcludedFromBuild(int nProjectHandle, Guid objectGuid)
        {
            IObjectManager objectManager = SystemInstances.ObjectMgr;
            for (Guid guid = objectGuid; guid != Guid.Empty; )
            {
                IMetaObjectStub mos = objectManager.GetMetaObjectStub(nProjectHandle, guid);
                foreach (IObjectProperty property in mos.Properties)
                {
                    IBuildProperty build = property as IBuildProperty;
                    if (build != null && build.ExcludeFromBuild)
                        return true;
                }
                guid = mos.ParentObjectGuid;
            }
            return false;
        }
    }
}
