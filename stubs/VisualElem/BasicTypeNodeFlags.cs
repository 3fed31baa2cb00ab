// Part of the stand-in for the platform: the flags of a basic type node of the visual elements' type
// node trees (used by parts 047, 022, 064, 073), one bit a flag as the users combine them.
using System;

namespace PELTELOR.ElreVia.VisualElem
{
    [Flags]
    public enum BasicTypeNodeFlags
    {
        None = 0,
        NODE = 0x1,
        IEC = 0x2,
        Local = 0x4,
        Hidden = 0x8,
        VarInOut = 0x10,
        VarOutput = 0x20,
        VarInOutInVisProfileSection = 0x40,
        IsValue = 0x80,
        IsExpression = 0x100,
        TextType = 0x200,
        ParameterStringOf = 0x400,
        AssignableFlag = 0x800,
        TypeNodeAssignableFlag = 0x1000,
        ReferenceFlag = 0x2000,
        OptionalAssign = 0x4000,
        FrameBackground = 0x8000,
        FrameForeground = 0x10000,
        VisuLocalVariable = 0x20000,
        VisuLocalVariableDeclaration = 0x40000,
        VisuLocalVariablePath = 0x80000,
        VisuLocalVariableReference = 0x100000,
        VisuLocalVariableUndefinedType = 0x200000,
        // Part 073's (web visualization) names: an expression node, the base of a visualization's nodes.
        NODE_TYPE_EXPRESSION = IsExpression,
        NODE_TYPE_VISUALISATION_BASE = 0x400000
    }
}
