using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace ApplicationComposerAlarmGenerator
{
	public class AlarmGeneratorFactory : IGeneratorFactory
	{
		public string Name
		{
			get { return "Alarm generator"; }
		}

		public IGenerator CreateGenerator()
		{
			return new AlarmGenerator();
		}
	}

	/// <summary>
	/// One alarm of one instance as generated: its condition prepared for the instance, or the error
	/// that kept it from being prepared.
	/// </summary>
	public class GeneratedAlarm
	{
		public string InstancePath;
		public string AlarmID;
		public string Condition;
		public string Error;
	}

	/// <summary>
	/// For each module instance whose module declares alarms, prepares each alarm's condition with
	/// AlarmExpressionPreparer: the module's variables get the instance path, constants their value.
	/// </summary>
	public class AlarmGenerator : IGenerator
	{
		private readonly List<GeneratedAlarm> m_alarms = new List<GeneratedAlarm>();

		public IList<GeneratedAlarm> Alarms
		{
			get { return m_alarms; }
		}

		public void Generate(int nProjectHandle)
		{
			m_alarms.Clear();
			foreach (Guid gd in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
			{
				if (!typeof(IModuleInstanceObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gd).ObjectType))
					continue;
				IModuleInstance inst = GH.Resolve<IModuleInstance>(nProjectHandle, gd);
				IAlarmExtensionDecl decl = inst.MetaData == null ? null : inst.MetaData.GetExtensionDecl(AlarmDeclCreator.ID) as IAlarmExtensionDecl;
				if (decl == null)
					continue;
				foreach (ISetAlarm alarm in decl.SetAlarms)
				{
					string stError;
					string stCondition = PrepareCondition(nProjectHandle, inst, decl.ModuleDecl, alarm, out stError);
					m_alarms.Add(new GeneratedAlarm { InstancePath = GeneratorHelpersPath(inst), AlarmID = alarm.AlarmID, Condition = stCondition, Error = stError });
				}
			}
		}

		private static string GeneratorHelpersPath(IModuleInstance inst)
		{
			return ACH.Helpers.GeneratorHelpers.GetInstFBPath(ACH.Helpers.ModuleHelpers.GetModuleRepository(), inst, true);
		}

		/// <summary>
		/// The alarm's condition ("expression" for a change alarm, "expression comparer limit" for a
		/// compare alarm, the range test for a range alarm) prepared for the instance; null with the
		/// error where it can't be.
		/// </summary>
		public static string PrepareCondition(int nProj, IModuleInstance inst, IMDecl mdecl, ISetAlarm alarm, out string stError)
		{
			string stCondition;
			IExpression tree;
			if (alarm is ISetAlarmCompare)
			{
				ISetAlarmCompare cmp = (ISetAlarmCompare)alarm;
				stCondition = cmp.Expression + " " + Symbol(cmp.Comparer) + " " + cmp.CompareExpression;
				tree = new OperatorExpression(Code(cmp.Comparer), TypeClass.Bool, Operand(cmp.Expression), Operand(cmp.CompareExpression));
			}
			else if (alarm is ISetAlarmRange)
			{
				ISetAlarmRange range = (ISetAlarmRange)alarm;
				string stLow = range.Expression + (range.LowIncludeBorder ? " >= " : " > ") + range.AreaLow;
				string stHigh = range.Expression + (range.HighIncludeBorder ? " <= " : " < ") + range.AreaHigh;
				stCondition = (range.InsideRange ? "" : "NOT ") + "(" + stLow + " AND " + stHigh + ")";
				tree = new OperatorExpression(Operator.AND, TypeClass.Bool, Operand(range.Expression), Operand(range.AreaLow), Operand(range.AreaHigh));
			}
			else
			{
				stCondition = ((ISetAlarmChange)alarm).Expression;
				tree = Operand(stCondition);
			}
			if (tree == null || (tree is OperatorExpression && ((OperatorExpression)tree).Operands.Any(o => o == null)))
			{
				stError = string.Format(Strings.Err_NotSupportedVariableOrConstant_1, stCondition);
				return null;
			}
			AlarmExpressionPreparer preparer = new AlarmExpressionPreparer(nProj, inst, mdecl, stCondition);
			((IExprement)tree).AcceptVisitor(preparer);
			stError = preparer.IsPreparationOK ? null : preparer.ErrorText;
			return preparer.IsPreparationOK ? preparer.PreparedExpression : null;
		}

		/// <summary>The operand (a variable or a literal) of the text, or null.</summary>
		private static IExpression Operand(string stText)
		{
			if (string.IsNullOrEmpty(stText))
				return null;
			ILanguageModelManager lmm = SystemInstances.LanguageModelMgr;
			return lmm.CreateParser(lmm.CreateScanner(stText)).ParseOperand();
		}

		private static string Symbol(EAlarmComparer comparer)
		{
			switch (comparer)
			{
				case EAlarmComparer.LT: return "<";
				case EAlarmComparer.LE: return "<=";
				case EAlarmComparer.NE: return "<>";
				case EAlarmComparer.GE: return ">=";
				case EAlarmComparer.GT: return ">";
				default: return "=";
			}
		}

		private static Operator Code(EAlarmComparer comparer)
		{
			switch (comparer)
			{
				case EAlarmComparer.LT: return Operator.LT;
				case EAlarmComparer.LE: return Operator.LE;
				case EAlarmComparer.NE: return Operator.NE;
				case EAlarmComparer.GE: return Operator.GE;
				case EAlarmComparer.GT: return Operator.GT;
				default: return Operator.EQ;
			}
		}
	}
}
