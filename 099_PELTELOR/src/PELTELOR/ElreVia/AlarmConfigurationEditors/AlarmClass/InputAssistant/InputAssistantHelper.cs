/*
 * Builds the input-assistant category arrays for the alarm class editor's fields. Each category is
 * created through ComponentManager.Singleton by GUID, and a filter callback on the variables
 * category decides which variables are offered. Every property read or method call returns newly
 * created instances, and several IntelliSense properties simply reuse
 * GeneralExpressionRValueCategory. The function-block-instance filter is an instance callback: on
 * first use it fills a case-insensitive name-to-signature cache, then walks a type's base chain
 * looking for an interface whose last dotted segment is IAlarmNotifiable.
 * FunctionblockInstanceLaunchInputAssistant clears that cache so the next filter call rebuilds it.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.InputAssistant
{
    internal sealed class InputAssistantHelper
    {
        /// <summary>
        /// Offers writable targets: a variables category filtered by the L-value callback, plus
        /// POUs.
        /// </summary>
        internal static IInputAssistantCategory[] VariableNotifiableLValueCategory
        {
            get
            {
                IInputAssistantCategory[] input =
                    new IInputAssistantCategory[2];
                IVariablesInputAssistantCategory c =
                    ((IVariablesInputAssistantCategory)ComponentManager.
                    Singleton.CreateInstance(Guids.VARIABLES));
                c.CallbackVariable = new AcceptVariableEventHandler(
                    OnVariableNotifiableLValueInputAssistantCallback);
                input[0] = c;
                input[1] = (IInputAssistantCategory)ComponentManager.Singleton.
                    CreateInstance(Guids.POUS);
                return input;
            }
        }

        /// <summary>
        /// General read-only expression set in fixed order: filtered variables, POUs, ST keywords
        /// and conversions.
        /// </summary>
        internal static IInputAssistantCategory[] GeneralExpressionRValueCategory
        {
            get
            {
                IInputAssistantCategory[] input = new IInputAssistantCategory[4];

                IVariablesInputAssistantCategory variableCategory =
                    ((IVariablesInputAssistantCategory)ComponentManager.Singleton.
                    CreateInstance(Guids.VARIABLES));
                variableCategory.CallbackVariable = new AcceptVariableEventHandler(
                    OnVariableNotifiableRValueInputAssistantCallback);
                input[0] = variableCategory;
                input[1] = (IInputAssistantCategory)ComponentManager.Singleton.
                    CreateInstance(Guids.POUS);
                input[2] = (IInputAssistantCategory)ComponentManager.Singleton.
                    CreateInstance(Guids.ST_IMPLEMENTATION_KEYWORD);
                input[3] = (IInputAssistantCategory)ComponentManager.Singleton.
                    CreateInstance(Guids.CONVERSIONS);

                return input;
            }
        }

        /// <summary>
        /// Same four categories as GeneralExpressionRValueCategory, plus a fifth category built
        /// from the given object model.
        /// </summary>
        internal static IInputAssistantCategory[] GetVariableNotifiableRValueCategory(
            IAlarmClassObjectModel alarmClassObjectModel)
        {
            IInputAssistantCategory[] input =
                new IInputAssistantCategory[5];

            IVariablesInputAssistantCategory variableCategory =
                ((IVariablesInputAssistantCategory)ComponentManager.Singleton.
                CreateInstance(Guids.VARIABLES));
            variableCategory.CallbackVariable = new AcceptVariableEventHandler(
                OnVariableNotifiableRValueInputAssistantCallback);
            input[0] = variableCategory;
            input[1] = (IInputAssistantCategory)ComponentManager.Singleton.
                CreateInstance(Guids.POUS);
            input[2] = (IInputAssistantCategory)ComponentManager.Singleton.
                CreateInstance(Guids.ST_IMPLEMENTATION_KEYWORD);
            input[3] = (IInputAssistantCategory)ComponentManager.Singleton.
                CreateInstance(Guids.CONVERSIONS);
            input[4] = new VariableNotifiableRValueCategory(alarmClassObjectModel);

            return input;
        }

        /// <summary>
        /// Delegates so that the IntelliSense list and the input assistant list for this field stay
        /// identical.
        /// </summary>
        internal static IInputAssistantCategory[] GetVariableNotifiableIntelliSenseCategory(
            IAlarmClassObjectModel alarmClassObjectModel)
        {
            return GetVariableNotifiableRValueCategory(alarmClassObjectModel);
        }

        /// <summary>
        /// Unlike its neighbours this property is not static, because its callback reads and fills
        /// the instance's _signatures cache.
        /// </summary>
        internal IInputAssistantCategory[] CallNotifiableFBInstanceCategory
        {
            get
            {
                IInputAssistantCategory[] input = new IInputAssistantCategory[1];

                IVariablesInputAssistantCategory variableCategory =
                    ((IVariablesInputAssistantCategory)ComponentManager.Singleton.
                    CreateInstance(Guids.VARIABLES));
                variableCategory.CallbackVariable = new AcceptVariableEventHandler(
                    OnCallNotifiableFBInstanceInputAssistantCallback);
                input[0] = variableCategory;

                return input;
            }
        }

        /// <summary>
        /// Each read of these delegating properties creates a fresh array, so callers never share
        /// category instances.
        /// </summary>
        internal static IInputAssistantCategory[] CallNotifiableFBInstanceIntelliSenseCategory
        {
            get
            {
                return GeneralExpressionRValueCategory;
            }
        }

        /// <summary>
        /// Only BOOL-class variables pass the filter attached here.
        /// </summary>
        internal static IInputAssistantCategory[] DeactivationVariableCategory
        {
            get
            {
                IInputAssistantCategory[] input = new IInputAssistantCategory[1];

                IVariablesInputAssistantCategory variableCategory = ((IVariablesInputAssistantCategory)
                    ComponentManager.Singleton.CreateInstance(Guids.VARIABLES));
                variableCategory.CallbackVariable = new AcceptVariableEventHandler(
                    OnDeactivationVariableInputAssistantCallback);
                input[0] = variableCategory;

                return input;
            }
        }

        internal static IInputAssistantCategory[] DeactivationVariableIntelliSenseCategory
        {
            get
            {
                return GeneralExpressionRValueCategory;
            }
        }

        internal static IInputAssistantCategory[] AdditionalParameterStructureAssignmentCategory
        {
            get
            {
                return GeneralExpressionRValueCategory;
            }
        }

        internal static IInputAssistantCategory[] AdditionalParameterStructureAssignmentIntelliSenseCategory
        {
            get
            {
                return GeneralExpressionRValueCategory;
            }
        }

        /// <summary>
        /// Clearing the cache forces the next function-block callback to reload all signatures from
        /// the language model.
        /// </summary>
        internal void FunctionblockInstanceLaunchInputAssistant()
        {
            _signatures = null;
        }

        #region Callback-methods

        /// <summary>
        /// Rejects inputs, in-outs and properties because they cannot serve as assignment targets
        /// here; all other variables pass.
        /// </summary>
        private static bool OnVariableNotifiableLValueInputAssistantCallback(IPreCompileContext pcc,
            ISignature signature, IVariable variable, ISignature signTopLevel,
            ISignature signCurrent)
        {
            if (variable.GetFlag(VarFlag.Input) ||
                variable.GetFlag(VarFlag.InOut) ||
                variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
                return false;

            return true;
        }

        /// <summary>
        /// Unlike the L-value filter, in-out variables are accepted here, and only inputs and
        /// properties are rejected.
        /// </summary>
        private static bool OnVariableNotifiableRValueInputAssistantCallback(IPreCompileContext pcc,
            ISignature signature, IVariable variable, ISignature signTopLevel,
            ISignature signCurrent)
        {
            if (variable.GetFlag(VarFlag.Input) ||
                variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
                return false;

            return true;
        }

        /// <summary>
        /// Maps signature OrgName to signature, ignoring case; it is null until the first
        /// function-block callback and after a reset.
        /// </summary>
        private Dictionary<string, ISignature> _signatures;

        private bool OnCallNotifiableFBInstanceInputAssistantCallback(IPreCompileContext pcc,
            ISignature signature, IVariable variable, ISignature signTopLevel,
            ISignature signCurrent)
        {
            // The cache is built once and then reused for every later callback until
            // FunctionblockInstanceLaunchInputAssistant clears it.
            if (_signatures == null)
            {
                ILanguageModelManager4 lmm4 = ((ILanguageModelManager4)PELTELOR.ElreVia.
                    Core.SystemInstances.LanguageModelMgr);
                ISignature[] sigsTemp = lmm4.AllPrecompiledSignatures(true, true);
                _signatures = new Dictionary<string, ISignature>(StringComparer.OrdinalIgnoreCase);
                if (sigsTemp != null)
                {
                    for (int i = 0; i < sigsTemp.Length; i++)
                    {
                        // When several signatures share the same name (ignoring case), the first
                        // one wins and later ones are skipped.
                        if (!_signatures.ContainsKey(sigsTemp[i].OrgName))
                            _signatures.Add(sigsTemp[i].OrgName, sigsTemp[i]);
                    }
                }
            }

            if (variable.GetFlag(VarFlag.Input) ||
                variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
                return false;

            IExpression baseExpression = null;

            // Checks the variable's own type first; baseExpression receives that type's base for
            // the chain walk below.
            bool lFinished = ImplementsIAlarmNotifiable(variable.Type.ToString(), out baseExpression);

            if (lFinished)
                return true;

            ISignature sig = null;
            // Climbs the inheritance chain while the base name is a cached signature. For example,
            // if type A extends B and B implements IAlarmNotifiable, the first check on A fails
            // and yields B, and the loop's check on B returns true. The walk stops with false when
            // the base is null or its name is unknown.
            while ((baseExpression != null) &&
                _signatures.TryGetValue(baseExpression.ToString(), out sig))
            {
                lFinished = ImplementsIAlarmNotifiable(baseExpression.ToString(), out baseExpression);

                if (lFinished)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts a variable only when its type class is BOOL.
        /// </summary>
        private static bool OnDeactivationVariableInputAssistantCallback(
            IPreCompileContext pcc, ISignature signature, IVariable variable,
            ISignature signTopLevel, ISignature signCurrent)
        {
            return (TypeClass.BoolType == variable.Type.Class);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns false with a null base when the type name is not cached. Otherwise the base
        /// expression is set even when the result is false, which lets the caller keep climbing.
        /// </summary>
        private bool ImplementsIAlarmNotifiable(string stType, out IExpression baseExpression)
        {
            baseExpression = null;

            ISignature sig = null;

            if (!_signatures.TryGetValue(stType, out sig))
                return false;

            ISignature2 sp2 = sig as ISignature2;

            baseExpression = sp2.BaseExpression;

            bool lFinished = false;

            if ((sp2.InterfaceExpressions != null) && (0 < sp2.InterfaceExpressions.Length))
            {
                int i = 0;

                while ((!lFinished) && (i < sp2.InterfaceExpressions.Length))
                {
                    string stSpelling = sp2.InterfaceExpressions[i].ToString();

                    // Only the last dotted segment is compared, so both "Lib.IAlarmNotifiable" and
                    // "ialarmnotifiable" match.
                    string[] stToken = stSpelling.Split('.');

                    if ("IAlarmNotifiable".Equals(
                        stToken[stToken.Length - 1],
                        StringComparison.OrdinalIgnoreCase))
                    {
                        lFinished = true;
                    }
                    else
                    {
                        i++;
                    }
                }
            }

            return lFinished;
        }
        #endregion
    }

}
