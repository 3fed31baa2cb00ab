// Part of the stand-in for the platform: the application composer helpers for extensions (namespace
// ACH.Helpers): the module and generator helpers of the composer, the precompile utilities (a constant
// evaluator over the declared constants) and the language model manager's converters.
using System;
using System.Linq;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace ACH.Helpers
{
    public static class ModuleHelpers
    {
        public static IModuleRepository GetModuleRepository()
        {
            return ComposerHelper.Repository;
        }
    }

    public static class GeneratorHelpers
    {
        public static string GetInstFBPath(IModuleRepository repository, IModuleInstance instance, bool bQualified)
        {
            return new ComposerHelper().GetInstFBPath(repository, instance, bQualified);
        }
    }

    /// <summary>The libraries an evaluation sees (the stand-in's precompile context holds no libraries).</summary>
    public interface ILibInfo
    {
    }

    public static class PCU
    {
        public static ILibInfo CreateLibInfo()
        {
            return new LibInfo();
        }

        public static IEvaluationContext CreateContext3(int nProjectHandle, int nLibProjectHandle, Guid objectGuid, ILibInfo libInfo)
        {
            return new EvaluationContext(nProjectHandle, objectGuid);
        }

        public static IConstantEvaluator CreateConstantEvaluator(IEvaluationContext context)
        {
            return new ConstantEvaluator(context);
        }

        private class LibInfo : ILibInfo
        {
        }

        private class EvaluationContext : IEvaluationContext
        {
            internal EvaluationContext(int nProjectHandle, Guid objectGuid)
            {
                ProjectHandle = nProjectHandle;
                ObjectGuid = objectGuid;
            }

            public int ProjectHandle { get; private set; }
            public Guid ObjectGuid { get; private set; }
        }

        /// <summary>The signatures of the global variable lists of the project (their language models'
        /// "global-interface" elements).</summary>
        private static System.Collections.Generic.IEnumerable<ISignature> GlobalVarLists(int nProjectHandle)
        {
            ILanguageModelManager lmm = SystemInstances.LanguageModelMgr;
            foreach (Guid guid in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
            {
                if (!typeof(ILanguageModelProvider).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid).ObjectType))
                    continue;
                System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                try
                {
                    document.LoadXml(((ILanguageModelProvider)SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guid).Object).GetLanguageModel());
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (System.Xml.XmlElement element in document.DocumentElement.ChildNodes.OfType<System.Xml.XmlElement>())
                {
                    System.Xml.XmlElement declaration = element["interface"];
                    if (element.Name == "global-interface" && declaration != null)
                        yield return ((IParser3)lmm.CreateParser(lmm.CreateScanner(declaration.InnerText))).ParseGlobalVarlist(element.GetAttribute("name"));
                }
            }
        }

        /// <summary>A literal, or the name of a constant (VAR CONSTANT) of the object or of a global variable list
        /// whose initial value is a literal.</summary>
        private class ConstantEvaluator : IConstantEvaluator
        {
            private readonly IEvaluationContext m_context;

            internal ConstantEvaluator(IEvaluationContext context)
            {
                m_context = context;
            }

            public ILiteralValue Evaluate(IExpression expression)
            {
                return expression as ILiteralValue ?? (expression == null ? null : Evaluate(expression.ToString()));
            }

            public ILiteralValue Evaluate(string stExpression)
            {
                return Evaluate(stExpression, new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase));
            }

            /// <summary>A constant's initial value is evaluated in turn (once a name, so that constants
            /// defined by each other give null).</summary>
            private ILiteralValue Evaluate(string stExpression, System.Collections.Generic.HashSet<string> seen)
            {
                ILanguageModelManager lmm = SystemInstances.LanguageModelMgr;
                IExpression expression = lmm.CreateParser(lmm.CreateScanner(stExpression)).ParseOperand();
                if (expression is ILiteralValue)
                    return (ILiteralValue)expression;
                if (!(expression is IVariableExpression))
                    return null;
                IPreCompileContext context = ACH.CH.ContextOf(m_context.ProjectHandle, m_context.ObjectGuid);
                if (context == null)
                    return null;
                ISignature own = context.GetSignature(m_context.ObjectGuid);
                foreach (ISignature signature in new[] { own }.Concat(context.GVLSignatures).Concat(GlobalVarLists(m_context.ProjectHandle)).Where(s => s != null))
                {
                    IVariable variable = signature[expression.ToString()];
                    if (variable != null && variable.HasFlag(VarFlag.IsConstant))
                        return variable.Initial == null || !seen.Add(expression.ToString()) ? null
                            : variable.Initial as ILiteralValue ?? Evaluate(variable.Initial.ToString(), seen);
                }
                return null;
            }
        }
    }

    public static class LMM
    {
        public static IConverterToIEC GetConverterToIEC(bool bOption1, bool bOption2, DisplayMode displayMode)
        {
            return SystemInstances.LanguageModelMgr.GetConverterToIEC(bOption1, bOption2, displayMode);
        }
    }
}
