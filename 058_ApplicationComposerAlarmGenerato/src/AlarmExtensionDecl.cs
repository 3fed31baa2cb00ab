using System;
using System.Collections.Generic;
using System.Globalization;
using PELTELOR.ElreVia.Composer;

namespace ApplicationComposerAlarmGenerator
{
	/// <summary>
	/// The comparison of a compare alarm: the alarm is active while "expression comparer limit" holds.
	/// </summary>
	public enum EAlarmComparer
	{
		LT,
		LE,
		EQ,
		NE,
		GE,
		GT
	}

	/// <summary>
	/// The alarms that a module declares for the alarm generator (section "alg.Alarms").
	/// </summary>
	public interface IAlarmExtensionDecl : IExtensionDecl
	{
		IList<ISetAlarm> SetAlarms { get; }
		/// <summary>The module declaration the alarms were read from.</summary>
		IMDecl ModuleDecl { get; }
	}

	/// <summary>
	/// One declared alarm: a sub-section "Change : id", "Compare : id" or "Range : id" of "alg.Alarms".
	/// </summary>
	public interface ISetAlarm
	{
		string AlarmID { get; }
		string ModuleCallFlags { get; }
		ITextRef Message { get; }
		string Class { get; }
		string LatchVar1 { get; }
		string LatchVar2 { get; }
		string Deactivation { get; }
		string PendingTime { get; }
		string HigherPrioAlarmID { get; }
	}

	/// <summary>Active when the expression changes.</summary>
	public interface ISetAlarmChange : ISetAlarm
	{
		string Expression { get; }
	}

	/// <summary>Active while the expression compares to the limit as the comparer says.</summary>
	public interface ISetAlarmCompare : ISetAlarm
	{
		string Expression { get; }
		EAlarmComparer Comparer { get; }
		string CompareExpression { get; }
		double Hysteresis { get; }
	}

	/// <summary>Active while the expression is inside (or outside) the range.</summary>
	public interface ISetAlarmRange : ISetAlarm
	{
		string Expression { get; }
		string AreaLow { get; }
		string AreaHigh { get; }
		bool LowIncludeBorder { get; }
		bool HighIncludeBorder { get; }
		bool InsideRange { get; }
		double Hysteresis { get; }
	}

	/// <summary>
	/// Reads the alarm declaration of a module. A definition "Message := list.id;" names the message's
	/// text list and text id; values are taken as written, missing ones are null.
	/// </summary>
	public class AlarmDeclCreator : IExtensionDeclCreator
	{
		public static readonly string ID = "alg.AlarmDecl";
		public static readonly string SECTION = "alg.Alarms";

		public string Id
		{
			get { return ID; }
		}

		/// <summary>Null when the module has no alarm section; a sub-section of another kind is skipped.</summary>
		public IExtensionDecl Read(IMDecl mdcl)
		{
			ISec sec = ModuleDeclaration.FindSec(mdcl.Secs, SECTION);
			if (sec == null)
				return null;
			List<ISetAlarm> alarms = new List<ISetAlarm>();
			foreach (ISec secAlarm in sec.Secs)
			{
				if (GH.StrEqIC(secAlarm.Name, "Change"))
					alarms.Add(new SetAlarmChange(secAlarm));
				else if (GH.StrEqIC(secAlarm.Name, "Compare"))
					alarms.Add(new SetAlarmCompare(secAlarm));
				else if (GH.StrEqIC(secAlarm.Name, "Range"))
					alarms.Add(new SetAlarmRange(secAlarm));
			}
			return new AlarmExtensionDecl(alarms, mdcl);
		}

		private class AlarmExtensionDecl : IAlarmExtensionDecl
		{
			internal AlarmExtensionDecl(IList<ISetAlarm> alarms, IMDecl mdcl)
			{
				SetAlarms = alarms;
				ModuleDecl = mdcl;
			}

			public IList<ISetAlarm> SetAlarms { get; private set; }
			public IMDecl ModuleDecl { get; private set; }
		}

		private class TextRef : ITextRef
		{
			internal TextRef(string stTextlistName, string stId)
			{
				TextlistName = stTextlistName;
				Id = stId;
			}

			public string TextlistName { get; private set; }
			public string Id { get; private set; }
		}

		private abstract class SetAlarm : ISetAlarm
		{
			protected readonly ISec m_sec;

			protected SetAlarm(ISec sec)
			{
				m_sec = sec;
				string stMessage = Def("Message");
				int nDot = stMessage == null ? -1 : stMessage.IndexOf('.');
				if (nDot > 0)
					Message = new TextRef(stMessage.Substring(0, nDot), stMessage.Substring(nDot + 1));
			}

			protected string Def(string stName)
			{
				return ModuleDeclaration.DefValue(m_sec, stName);
			}

			protected double DefDouble(string stName)
			{
				double d;
				return double.TryParse(Def(stName), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0.0;
			}

			public string AlarmID { get { return m_sec.Target; } }
			public string ModuleCallFlags { get { return Def("CallFlags"); } }
			public ITextRef Message { get; private set; }
			public string Class { get { return Def("Class"); } }
			public string LatchVar1 { get { return Def("LatchVar1"); } }
			public string LatchVar2 { get { return Def("LatchVar2"); } }
			public string Deactivation { get { return Def("Deactivation"); } }
			public string PendingTime { get { return Def("PendingTime"); } }
			public string HigherPrioAlarmID { get { return Def("HigherPrioAlarm"); } }
			public string Expression { get { return Def("Expression"); } }
		}

		private class SetAlarmChange : SetAlarm, ISetAlarmChange
		{
			internal SetAlarmChange(ISec sec) : base(sec)
			{
			}
		}

		private class SetAlarmCompare : SetAlarm, ISetAlarmCompare
		{
			internal SetAlarmCompare(ISec sec) : base(sec)
			{
			}

			/// <summary>An unknown comparer reads as EQ.</summary>
			public EAlarmComparer Comparer
			{
				get
				{
					EAlarmComparer comparer;
					return Enum.TryParse(Def("Comparer"), true, out comparer) ? comparer : EAlarmComparer.EQ;
				}
			}

			public string CompareExpression { get { return Def("Limit"); } }
			public double Hysteresis { get { return DefDouble("Hysteresis"); } }
		}

		private class SetAlarmRange : SetAlarm, ISetAlarmRange
		{
			internal SetAlarmRange(ISec sec) : base(sec)
			{
			}

			public string AreaLow { get { return Def("Low"); } }
			public string AreaHigh { get { return Def("High"); } }
			public bool LowIncludeBorder { get { return GH.StrEqIC(Def("IncludeLow"), "TRUE"); } }
			public bool HighIncludeBorder { get { return GH.StrEqIC(Def("IncludeHigh"), "TRUE"); } }
			public bool InsideRange { get { return !GH.StrEqIC(Def("Inside"), "FALSE"); } }
			public double Hysteresis { get { return DefDouble("Hysteresis"); } }
		}
	}
}
