// Part of the stand-in for the platform: a network of an FBD/LD/IL implementation (its trees and
// split points, and its IL lines when shown as IL), which part 111 implements.
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLObject
{
    public interface INetwork : INWLItem
    {
        INWLImplementationObject ImplObj { get; set; }

        string Comment { get; set; }

        string Title { get; set; }

        string Label { get; set; }

        bool OutCommented { get; set; }

        int NetworkItemCount { get; }

        IBoxTree GetTree(int i);

        void SetTree(int i, IBoxTree ibt);

        IOperand GetSplitPoint(int i);

        void SetSplitPoint(int i, IOperand iop);

        void AppendTree(IBoxTree ibt);

        void InsertTree(int i, IBoxTree ibt);

        void AppendSplitPoint(IOperand iop);

        void InsertSplitPoint(int i, IOperand iop);

        void RemoveNetworkItem(int i);

        int GetCodeOffsetById(long id);

        long[] GetIdSetByCodeOffset(int iOffset);

        INWLItem GetItemById(long id);
    }

    public interface INetwork2 : INetwork
    {
        bool SetStatement(IStatement state, Guid guidObject);
    }

    public interface INetwork3 : INetwork2
    {
        long[] GetIdSetByCodeOffset(INWLItem inwlitem, int iOffset);
    }

    public interface INetwork4 : INetwork3
    {
        void Accept(INWLItemVisitor visitor);
    }

    public interface INetworkWithIL : INetwork
    {
        bool ILActive { get; set; }

        bool ILValid { get; set; }

        bool FBDValid { get; set; }

        int ILLineCount { get; }

        IILStatement GetILLine(int i);

        void SetILLine(int i, IILStatement illine);

        void AppendILLine(IILStatement illine);

        void InsertILLine(int i, IILStatement illine);

        void RemoveILLine(int i);

        void ActivateIL(Guid guidObject);

        void ActivateFBD(Guid guidObject);

        void GetImplementationSnippetFromIL(LStringBuilder stringBuilder, bool bPositionPragmas, bool bImplicitVars);

        void GetImplementationSnippetFromIL(LStringBuilder stringBuilder, int iLineNum, bool bPositionPragmas, bool bImplicitVars);
    }
}
