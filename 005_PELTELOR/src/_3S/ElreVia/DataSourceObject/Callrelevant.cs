/*
 * Declares contracts only, with no logic: an update hook that takes an item carrying new data, a
 * namespace lookup by application GUID and project id, the SymbolAccess values, a visual call tree
 * node that can also emit code, a naming provider, and a list of entry names. The call tree node
 * carries two code-generation routes side by side: the obsolete StringBuilder methods and the
 * language-model Fill methods. Because all interface members must be implemented, every
 * implementer has to supply both routes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.DataSourceObject.CodeGeneration;
using Variable = PELTELOR.ElreVia.DataSourceObject.CodeGeneration.Variable;

namespace PELTELOR.ElreVia.DataSourceObject
{
    internal interface ICompilerelevantUpdateable
    {
        void Update(IDataSourceItem itemWithNewData);
    }

    internal interface INamespacesCache
    {
        string GetNamespace(Guid gdApplication, string stProjectId);
    }

    public enum SymbolAccess
    {
        None,
        Read,
        Write,
        ReadWrite,
        Void
    }

    public interface IVisualCallTreeNode
    {
        string Name { get; }
        int ChildCount { get; }
        IVisualCallTreeNode GetChild(int nIndex);
        /// <summary>
        /// Parent can be set apart from AddNode and RemoveNode, so each implementation decides how
        /// to keep parent and child links in step.
        /// </summary>
        IVisualCallTreeNode Parent { get; set; }
        void AddNode(IVisualCallTreeNode node);
        void RemoveNode(IVisualCallTreeNode node);
        void RemoveAllNodes();
        IVisualCallTreeNode[] GetNodes();
        void Update(IDataSourceSelection[] dataSourceSelections);
        void UpdateReplacementPath(ref string stVisu, ref string stName, ref string stReplacement);
        /// <summary>
        /// Both counters are passed by ref so that an implementation can change the caller's values
        /// in place.
        /// </summary>
        void CountFrameData(ref int nFrameData, ref int nReplacementInfo);
        [Obsolete("Textual language model is no longer up to date. Use FillDeclarations instead")]
        void CreateDeclCode(StringBuilder sbTemp);
        [Obsolete("Textual language model is no longer up to date. Use FillImplementation instead")]
        void CreateBodyCode(StringBuilder sbTemp);
        void FillDeclarations(List<Variable> variables, LanguageModelHelper lmHelp);
        void FillImplementation(ISequenceStatement2 result, LanguageModelHelper lmHelp);
    }

    public interface ICompileNameInfoProvider
    {
        string GetNextNormalName(string stBaseName, bool bOriginalType);
        string Get2ndLevelName(string stObjectName, string stBaseName, bool bForceOld);
        Guid GetLanguageModelGuid(string stName);
    }

    public interface ILanguageModelGuidEntryProvider
    {
        string[] EntryNames { get; }
    }
}
