// Part of the stand-in for the platform: the calls of a visitor's visit method and of an element's
// AddWarning that the parts make on the interfaces; the visitors and elements of the parts name these
// methods on their classes, so they are found by name, as the stand-in's parse tree finds visit methods.
using System.Reflection;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public static class ExprementExtensions
    {
        /// <summary>Calls the visitor's public visit method whose parameter takes the element (the most
        /// derived one); nothing where the visitor has none for it.</summary>
        public static void visit(this IExprVisitor visitor, IExprement element)
        {
            MethodInfo best = null;
            foreach (MethodInfo method in visitor.GetType().GetMethods())
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (method.Name != "visit" || parameters.Length != 1 || !parameters[0].ParameterType.IsInstanceOfType(element))
                    continue;
                if (best == null || best.GetParameters()[0].ParameterType.IsAssignableFrom(parameters[0].ParameterType))
                    best = method;
            }
            if (best != null)
                best.Invoke(visitor, new object[] { element });
        }

        /// <summary>Reports a warning at the element through its own AddWarning method; nothing where it has none.</summary>
        public static void AddWarning(this IExpression2 expression, string stWarning)
        {
            MethodInfo method = expression.GetType().GetMethod("AddWarning", new[] { typeof(string) });
            if (method != null)
                method.Invoke(expression, new object[] { stWarning });
        }
    }
}
