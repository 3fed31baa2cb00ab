/*
 * Builds the arrays of input-assistant categories that the alarm group editors offer for
 * deactivation, digital observation, numeric limit, any-type and latch expressions. Each kind of
 * expression comes in two forms: an input-assistant form holding only a variables category, and an
 * IntelliSense form that adds the POUS, ST implementation keyword and conversions categories after
 * it. Every category is requested from ComponentManager.Singleton.CreateInstance with an
 * identifier from Guids on each property read, so nothing is cached between callers. The variables
 * category receives one of the private static callbacks below as its CallbackVariable, and that
 * callback returns true to accept the variable passed to it.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup
{
    internal static class InputAssistantHelper
    {
        /// <summary>
        /// Offers only BOOL variables, because its callback accepts a variable only when its type
        /// class is Bool.
        /// </summary>
        internal static IInputAssistantCategory[] DeactivationExpressionInputAssistant
        {
            get
            {
                // A new list and new category instances are built on every read, so two reads
                // yield distinct arrays and distinct callback registrations.
                List<IInputAssistantCategory> caegories = new List<IInputAssistantCategory>();
                // The cast throws InvalidCastException if the component created for
                // Guids.VARIABLES does not implement IVariablesInputAssistantCategory.
                IVariablesInputAssistantCategory variables = (IVariablesInputAssistantCategory) ComponentManager.Singleton.CreateInstance(Guids.VARIABLES);
                variables.CallbackVariable = new AcceptVariableEventHandler(OnDeactivationVariableInputAssistantCallback);
                caegories.Add(variables);
                return caegories.ToArray();
            }
        }

        /// <summary>
        /// Unlike the input-assistant form, this does not restrict variables to BOOL. Its callback
        /// only drops init-only variables and properties.
        /// </summary>
        internal static IInputAssistantCategory[] DeactivationExpressionIntelliSense
        {
            get
            {
                List<IInputAssistantCategory> caegories = new List<IInputAssistantCategory>();
                IVariablesInputAssistantCategory variables = (IVariablesInputAssistantCategory) ComponentManager.Singleton.CreateInstance(Guids.VARIABLES);
                variables.CallbackVariable = new AcceptVariableEventHandler(OnDeactivationVariableInputAssistantIntellisenseCallback);
                caegories.Add(variables);
                // Array order is variables, POUS, ST_IMPLEMENTATION_KEYWORD, CONVERSIONS, and the
                // AnyType and Latch IntelliSense getters use the same order.
                caegories.Add((IInputAssistantCategory) ComponentManager.Singleton.CreateInstance(Guids.POUS) );
                caegories.Add((IInputAssistantCategory) ComponentManager.Singleton.CreateInstance(Guids.ST_IMPLEMENTATION_KEYWORD) );
                caegories.Add((IInputAssistantCategory) ComponentManager.Singleton.CreateInstance(Guids.CONVERSIONS) );
                return caegories.ToArray();
            }
        }

        /// <summary>
        /// Reuses the deactivation callback, so digital observation expressions are also limited to
        /// BOOL variables.
        /// </summary>
        internal static IInputAssistantCategory[] DigitalObservationExpressionInputAssistant
        {
            get
            {
                List<IInputAssistantCategory> caegories = new List<IInputAssistantCategory>();
                IVariablesInputAssistantCategory variables = (IVariablesInputAssistantCategory) ComponentManager.Singleton.CreateInstance(Guids.VARIABLES);
                variables.CallbackVariable = new AcceptVariableEventHandler(OnDeactivationVariableInputAssistantCallback);
                caegories.Add(variables);
                return caegories.ToArray();
            }
        }

        internal static IInputAssistantCategory[] DigitalObservationExpressionIntelliSense
        {
            get
            {
                // Delegates to DeactivationExpressionIntelliSense, so any change to that getter's
                // categories or filter changes this one as well.
                return DeactivationExpressionIntelliSense;
            }
        }

        /// <summary>
        /// Its callback returns true for any variable, so this list shows variables of every type.
        /// </summary>
        internal static IInputAssistantCategory[] NumericLimitExpressionInputAssistant
        {
            get
            {
                List<IInputAssistantCategory> caegories = new List<IInputAssistantCategory>();
                IVariablesInputAssistantCategory variables = (IVariablesInputAssistantCategory) ComponentManager.Singleton.CreateInstance(Guids.VARIABLES);
                variables.CallbackVariable = new AcceptVariableEventHandler(OnNumericVariableInputAssistantCallback);
                caegories.Add(variables);
                return caegories.ToArray();
            }
        }

        internal static IInputAssistantCategory[] NumericLimitExpressionIntelliSense
        {
            get
            {
                // Shares the deactivation IntelliSense categories and filter, not a
                // numeric-specific one.
                return DeactivationExpressionIntelliSense;
            }
        }

        internal static IInputAssistantCategory[] AnyTypeExpressionInputAssistant
        {
            get
            {
                List<IInputAssistantCategory> caegories = new List<IInputAssistantCategory>();
                IVariablesInputAssistantCategory variables = (IVariablesInputAssistantCategory) ComponentManager.Singleton.CreateInstance(Guids.VARIABLES);
                // The any-type callback ignores its arguments and accepts every variable.
                variables.CallbackVariable = new AcceptVariableEventHandler(OnAnyTypeVariableInputAssistantCallback);
                caegories.Add(variables);
                return caegories.ToArray();
            }
        }

        internal static IInputAssistantCategory[] AnyTypeExpressionIntelliSense
        {
            get
            {
            List<IInputAssistantCategory> caegories = new List<IInputAssistantCategory>();
                IVariablesInputAssistantCategory variables = (IVariablesInputAssistantCategory) ComponentManager.Singleton.CreateInstance(Guids.VARIABLES);
                // Filters out init-only variables and properties, but applies no type check.
                variables.CallbackVariable = new AcceptVariableEventHandler(OnAnyTypeVariableInputAssistantIntellisenseCallback);
                caegories.Add(variables);
                caegories.Add((IInputAssistantCategory) ComponentManager.Singleton.CreateInstance(Guids.POUS) );
                caegories.Add((IInputAssistantCategory) ComponentManager.Singleton.CreateInstance(Guids.ST_IMPLEMENTATION_KEYWORD) );
                caegories.Add((IInputAssistantCategory) ComponentManager.Singleton.CreateInstance(Guids.CONVERSIONS) );
                return caegories.ToArray();
            }
        }

        internal static IInputAssistantCategory[] LatchVariableInputAssistant
        {
            get
            {
                List<IInputAssistantCategory> caegories = new List<IInputAssistantCategory>();
                IVariablesInputAssistantCategory variables = (IVariablesInputAssistantCategory) ComponentManager.Singleton.CreateInstance(Guids.VARIABLES);
                // The latch input-assistant callback accepts every variable.
                variables.CallbackVariable = new AcceptVariableEventHandler(OnLatchVariableInputAssistantCallback);
                caegories.Add(variables);
                return caegories.ToArray();
            }
        }

        internal static IInputAssistantCategory[] LatchVariableIntelliSense
        {
            get
            {
                List<IInputAssistantCategory> caegories = new List<IInputAssistantCategory>();
                IVariablesInputAssistantCategory variables = (IVariablesInputAssistantCategory) ComponentManager.Singleton.CreateInstance(Guids.VARIABLES);
                variables.CallbackVariable = new AcceptVariableEventHandler(OnLatchVariableInputAssistantIntellisenseCallback);
                caegories.Add(variables);
                caegories.Add((IInputAssistantCategory) ComponentManager.Singleton.CreateInstance(Guids.POUS) );
                caegories.Add((IInputAssistantCategory) ComponentManager.Singleton.CreateInstance(Guids.ST_IMPLEMENTATION_KEYWORD) );
                caegories.Add((IInputAssistantCategory) ComponentManager.Singleton.CreateInstance(Guids.CONVERSIONS) );
                return caegories.ToArray();
            }
        }

        /// <summary>
        /// Only the variable argument is read; the context and signatures are ignored. A variable
        /// whose type class is Bool returns true, and an INT variable returns false. The variable
        /// must be non-null because its Type is dereferenced.
        /// </summary>
        static private bool OnDeactivationVariableInputAssistantCallback(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent)
        {
            // only BOOLs
            return variable.Type.Class == TypeClass.Bool;
        }

        /// <summary>
        /// Accepts every variable without looking at any argument.
        /// </summary>
        static private bool OnLatchVariableInputAssistantCallback(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent)
        {
            return true;
        }

        static private bool OnDeactivationVariableInputAssistantIntellisenseCallback(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent)
        {
            // Rejected if either condition holds. For example, a variable with the property
            // attribute but without VARFLAG_INITONLY still returns false. Only a variable with
            // neither is accepted.
            if (variable.GetFlag(VarFlag.VARFLAG_INITONLY) 
                || variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Has the same body as OnDeactivationVariableInputAssistantIntellisenseCallback, but it is
        /// a separate method, so editing one does not change the other.
        /// </summary>
        static private bool OnLatchVariableInputAssistantIntellisenseCallback(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent)
        {
            if (variable.GetFlag(VarFlag.VARFLAG_INITONLY)
                || variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same init-only and property rule as the other IntelliSense callbacks, with no
        /// restriction on the variable's type.
        /// </summary>
        static private bool OnAnyTypeVariableInputAssistantIntellisenseCallback(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent)
        {
            if (variable.GetFlag(VarFlag.VARFLAG_INITONLY) 
                || variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ignores all arguments and accepts every variable, so no numeric type check happens here.
        /// </summary>
        static private bool OnNumericVariableInputAssistantCallback(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent)
        {
            return true;
        }

        /// <summary>
        /// Ignores all arguments and accepts every variable.
        /// </summary>
        static private bool OnAnyTypeVariableInputAssistantCallback(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent)
        {
            return true;
        }
    }
}
