// Part of the stand-in for the platform: a CASE statement and its cases.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ICaseStatement : IStatement
    {
        IExpression Switch { get; }
        ICase[] Cases { get; }
        /// <summary>The ELSE part, null where there is none.</summary>
        IStatement Else { get; }
    }

    public interface ICase
    {
        ICaseLabelStatement Label { get; }
        IStatement Controlled { get; }
    }
}
