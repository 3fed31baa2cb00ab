using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Zusammenfassung für TraceHelper.
	/// </summary>
	abstract class Helper
	{
		/// <summary>
		/// Trig, Auto, Condition
		/// </summary>
		public static PacketFlags GetPacketFlags ( TraceRec tr )
		{
			// Exactly one of the two timestamp units is always set. Autostart is set or cleared
			// explicitly from the record.
			PacketFlags pf = 0;

			if ( tr.MicroSeconds )
				pf |= PacketFlags.TimestampUS;
			else
				pf |= PacketFlags.TimestampMS;

			if ( tr.Autostart )
				pf |= PacketFlags.Autostart;
			else
				pf &= ~PacketFlags.Autostart;

			// Condition must not be null, or Trim throws. A whitespace-only condition counts as no
			// condition.
			if ( tr.Condition.Trim() != "" )
				pf |= PacketFlags.Condition;

			return pf;
		}
		/// <summary>
		/// Risingedge, Fallingedge, Triggered
		/// </summary>
		public static TriggerFlags GetTriggerFlags ( TraceRec tr )
		{
			// Untriggered traces get no trigger flags, so edge bits stored in the record are
			// dropped as well. Triggered traces always get Trigger2 added.
			if ( (tr.TriggerFlags & TriggerFlags.Triggered) == 0 )
				return 0;

			// should be taken from the trace, but
			// currently the UI does not allow to specify this
			return tr.TriggerFlags | TriggerFlags.Trigger2;
		}
		#region Types
		/// <summary>
		/// One scanner and parser are shared by every ParseType and ParseExpression call. Each call
		/// re-initializes the scanner, so calls must not overlap. Both are created when Helper is
		/// first used, so LanguageModelMgr must exist by then.
		/// </summary>
		private static IScanner s_scanner = SystemInstances.LanguageModelMgr.CreateScanner ( 
													String.Empty,
													false,
													false,
													false,
													false );

		/// <summary>
		/// The parser must implement IParser3, or s_parser is null and every parse call throws.
		/// </summary>
		private static IParser3 s_parser = SystemInstances.LanguageModelMgr.CreateParser(s_scanner) as IParser3;

		/// <summary>
		/// Parses stType and returns the corresponding ICompiledType or
		/// null. (on parse errors)
		/// </summary>
		public static ICompiledType ParseType ( string stType )
		{
			// The scanner must be loaded with the text before the parser reads from it. The result
			// is null when the text does not parse.
			s_scanner.Initialize ( stType );
			ICompiledType ct = s_parser.ParseTypeDeclaration ();
			return ct;
		}
		/// <summary>
		/// Parses the given expression and returns
		/// the corresponding IExpression for or null.
		/// </summary>
		public static IExpression ParseExpression ( string stExpression )
		{
            IExpression expr = null;

			s_scanner.Initialize ( stExpression );

            expr = s_parser.ParseExpression();

			return expr;
		}


		#region Types

		/// <summary>
		/// Gets the compiled type (if t is an expression)
		/// </summary>
		public static ICompiledType CompiledType ( IType t )
		{
			// Compiled types are returned unchanged. Other types are rebuilt by parsing the name
			// of their type class.
			if ( t is ICompiledType )
				return (ICompiledType) t;

			// The enum name is used as the type text, except for the two classes whose keyword is
			// spelled differently.
			string s = t.Class.ToString();

			switch ( t.Class )
			{
				case TypeClass.tDataAndTime:
					s = "DATA_AND_TIME";
					break;
				case TypeClass.tTimeOfDay:
					s = "TIME_OF_DAY";
					break;
			}
			return ParseType(s);
		}
		/// <summary>
		/// Gets the ICompiledType belonging to the given typeclass
		/// </summary>
		public static ICompiledType CompiledTypeFromClass ( TypeClass tc )
		{
			// Uses the same class-to-text mapping as CompiledType. The result is null when the
			// text does not parse.
			string stType;

			switch ( tc )
			{
				case TypeClass.tDataAndTime:
					stType = "DATA_AND_TIME";
                    break;
				case TypeClass.tTimeOfDay:
					stType = "TIME_OF_DAY";
                    break;
                default:
                    stType = tc.ToString();
                    break;
			}
			return ParseType(stType);
		}

		#endregion

		/// <summary>
		/// Berechnet die Groesse des Datentypes
		/// </summary>
		public static uint GetTypeSize ( IType t )
		{
			ICompiledType ct = CompiledType(t);
            // A type that cannot be compiled has size 0. Size gets no context.
            int size = ct != null ? ct.Size(null) : 0;
			return (uint) size;
		}
		#endregion

		#region Varable Expressions

		/// <summary>
		/// problem: in manchen faellen muss man
		/// typisierten Ausdruck haben, z.B. foo[2], im andern
		/// untypisierten Ausdruck, z.B. wenn foo[2] einen fehler gibt
		/// wird foo[2] in online 'parameter' behandelt.
		/// Momentan lasse ich ihn als untypisiert wenn moeglich.
		/// Wollt ihr vielleicht auch typisierten ausdruck haben?
		/// Siehe Parse()
		/// </summary>
		public static TraceVarResult GetAddressInfo( Guid gdApp, string stExp,
											out IAddressInfo ai,	
											out IExpression exp
											)
		{
			// ai is null on every error return. exp stays set when the failure comes after
			// parsing.
			exp = null;
			ai = null;
			IInstanceFactory kFactory = ComponentManager.Singleton.InstanceFactory;
			ILanguageModelUtilities2 lmu = kFactory.GetSystemInstance(
				typeof(ILanguageModelUtilities).FullName
				) as ILanguageModelUtilities2;

			if ( lmu == null )
			{
				ai = null;
				return TraceVarResult.Error(ETraceVarResult.InvalidExpression, "LanguageModelUtilites2 not found");
			}

			ICompileUtilities cu = lmu.CompileUtils;

			IEnumerable<IMessage> enPC;
            exp = cu.ParseAndTypifyExpression(gdApp, stExp, -1, out enPC);
			// Only Error and FatalError messages fail the expression, and the first one's text is
			// reported. This runs before the null check, so a parser message wins over "Internal
			// error".
			IMessage msgFirstError = Fun.Find<IMessage>(

                msg =>
                    msg.Severity == Severity.Error || msg.Severity == Severity.FatalError,
                enPC);

			if ( msgFirstError != null )
			{
                return TraceVarResult.Error(ETraceVarResult.InvalidExpression, msgFirstError.Text);
			}

			if ( exp == null )
			{
                return TraceVarResult.Error(ETraceVarResult.InvalidExpression, "Internal error");
			}

            IAddressInfoCreator aic = cu.CreateAddressInfoCreator();

			// The address is resolved relative to the resource and application path, for example
			// "Res.App.".
			string stInstancePath = GetInstancePath ( gdApp );

			string stError;
            ai = aic.GetAddressInfo(stInstancePath, exp, out stError);

			if ( ai == null )
			{
				return TraceVarResult.Error(ETraceVarResult.InvalidExpression, stError );
			}
			return TraceVarResult.OK();
		}
		/// <summary>
		/// Für monitoring-Expression
		/// </summary>
		public static string GetInstancePath ( Guid gdApp )
		{
			// Only the primary project is searched. The application's grandparent is taken as the
			// resource: app "App" under grandparent "Res" gives "Res.App.".
			int nProject = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			IObjectManager om = SystemInstances.ObjectMgr;
			
			IMetaObjectStub appStub = om.GetMetaObjectStub ( nProject, gdApp );
			IMetaObjectStub resStub = GetParent ( om, GetParent(om, appStub) );

			return resStub.Name + '.' + appStub.Name + '.';
		}
		private static IMetaObjectStub GetParent ( IObjectManager om, IMetaObjectStub mos )
		{
			// Checked only in debug builds. A null stub in a release build throws when its
			// properties are read.
			Debug.Assert ( mos != null );

			return om.GetMetaObjectStub ( mos.ProjectHandle, mos.ParentObjectGuid );
		}
		#endregion

		/// <summary>
		/// Vorhandene Messages fuer den Tracetaegruppe entfernen
		/// </summary>
		public static void ClearMessages()
		{
			IMessageCategory mc = TraceMessageCategory.Singleton;
			SystemInstances.MessageStorage.ClearMessages( mc );
		}
		/// <summary>
		/// Vorhandene Messages fuer den Tracetaegruppe entfernen
		/// eine neue einfuegen.
		/// </summary>
		public static void AddMessage( IMetaObject moTrace,
									   string stMsg, long lPosition, string stAdditionalText )
		{
			IMessageCategory mc = TraceMessageCategory.Singleton;
			// Earlier trace messages are removed first, so after this call the trace category
			// holds only this message.
			SystemInstances.MessageStorage.ClearMessages(mc);

			// The separating space is added even when stAdditionalText is empty.
			string stText = stMsg + " " + stAdditionalText;

			TraceMessage tm = new TraceMessage(
				moTrace.ProjectHandle, moTrace.ObjectGuid,
				stText, lPosition );

			SystemInstances.MessageStorage.AddMessage(mc, tm);
		}
		/// <summary>
		/// Berechnet die Position. iVar is bezogen auf 0, realVar auf 1
		/// nRealTrace ist 0-basierend, TraceViewObject basiert auf 1
		/// </summary>
		public static long Pos(TraceRec trParam, InputPosition ip, int iVar)
		{
			// Only the Config position carries a variable number. iVar 2 at Config gives 3*100 +
			// (int)Config, and every other position gives just (int)ip. The two parts stay apart
			// only while (int)ip is below 100.
			int realVar = (ip == InputPosition.Config) ? iVar + 1 : 0;
			return realVar*100 + (int)ip;
		}
		public static long Pos(TraceRec trParam, InputPosition ip)
		{
			// iVar -1 makes realVar 0 for Config, meaning no variable.
			return Pos ( trParam, ip, -1);
		}

		/// <summary>
		/// Position und Applicationname
		/// </summary>
		public static string GetApplicationName(IMetaObject moTrace)
		{
			IObjectManager om = SystemInstances.ObjectMgr;
			IMetaObjectStub moApp = om.GetMetaObjectStub( moTrace.ProjectHandle,
				moTrace.ParentObjectGuid);
			// An empty string is returned when the parent stub is not found.
			if(moApp != null)
				return moApp.Name;

			return string.Empty;
		}

		public static bool IsTraceType ( TypeClass tc )
		{
			// Every type class not listed here counts as traceable, including ones added to the
			// enum later.
			switch ( tc )
			{
				case TypeClass.tString:
				case TypeClass.tWString:
				case TypeClass.tArray:
				case TypeClass.tParamsList:
				case TypeClass.tUserdef:
				case TypeClass.tNamespaceRef:
					return false;
				default:
					return true;
			}
		}

		#region Casting

		private static Int64Union s_union = Int64Union.Empty();

		#endregion

		#region Compilecontext

		private static ILanguageModelManager LMM
		{
			get { return SystemInstances.LanguageModelMgr; }
		}

		public static ICompileContext4 GetCompileContext(Guid guidApplication)
		{
			// Null when there is no context or it does not implement ICompileContext4.
			return LMM.GetCompileContext ( guidApplication ) as ICompileContext4;
		}

		public static IScope CreateScope ( Guid guidApplication )
		{
			ICompileContext4 cc = GetCompileContext ( guidApplication );
			if ( cc == null )
				return null;

			return cc.CreateGlobalIScope();
		}

		public static IIECExprInfo GetExprInfoPre ( IMetaObject moTrace, string stExpr )
		{
			// The trace object's parent is taken as its application.
			Guid guidApp = moTrace.ParentObjectGuid;
			ITraceTypeHelper th = Helper.GetTypeHelper(moTrace);
            if (th == null)
                return null;
			
            return th.GetIECExprInfo(stExpr, guidApp);
		}

        public static bool ContainsPointerDeref(IMetaObject moTrace, string stExp)
        {
            ITraceTypeHelper2 th = GetTypeHelper(moTrace);
            if (th == null)
                return false;

            return th.ContainsPointerDeref(stExp);
        }

        public static ITraceTypeHelper2 GetTypeHelper(IMetaObject moTrace)
        {
            // Null when the object or its helper lacks the newer interface. The callers then
            // return null or false.
            ITraceObject7 trObj = moTrace.Object as ITraceObject7;
            if (trObj == null)
                return null;

            return trObj.GetTypeHelper() as ITraceTypeHelper2;
        }

		#endregion

		#region Variable size

		/// <summary>
		/// Gets the size of the largest variable
		/// </summary>
		public static uint GetMaxVarSize( IMetaObject moTrace, ITraceRecord tr )
		{
		    // The 4 bytes of the time variable are always included. This keeps the sequence
		    // non-empty for Foldl1 and makes the result at least 4, even with no variables.
		    IEnumerable<uint> enSize = Fun.Join(

                // the size of the time variable
		        Fun.Tuple<uint>(4),

                // the maximum of all variables
                Fun.Map(
                    (ITraceMgrVariable v) => GetVarSize ( moTrace, v ), 0u,
                    tr.Variables));

		    uint uiMaxSize = Fun.Foldl1<uint>(

                enSize,  (uiA, uiB) => Math.Max ( uiA, uiB ) );

			return uiMaxSize;
		}

		public static uint GetVarSize( IMetaObject moTrace, ITraceMgrVariable v )
		{
			// Parameter sizes are rounded up from bits to bytes: 1 bit gives 1, 9 bits give 2.
			// Unknown parameters or expressions count as 0.
			ParamLoc paramloc = ParamLoc.Parse ( v.stVariableName );
			if ( paramloc != null )
			{
				ParamInst p = PH.FindParameter ( paramloc );
				if ( p==null )
					return 0;

				uint iSizeInBits = (uint) p.Element.GetBitSize();
				return (iSizeInBits+7)/8;
			}
			else
			{
				IIECExprInfo iee = Helper.GetExprInfoPre ( moTrace, v.stVariableName );
                if (iee == null)
                    return 0;

				ICompiledType ct = CompiledType(iee.Type);
				return ct != null ? (uint) ct.Size(null) : 0;
			}
		}

		#endregion

		#region Type Queries

		public static bool IsBool ( TypeClass tc )
		{
			switch ( tc )
			{
				case TypeClass.tBool:
				case TypeClass.tBit:
				case TypeClass.tBool8:
					return true;
				default:
					return false;
			}
		}
		/// <summary>
		/// Returns true if a ctSrc is assignable to ctDest without class cast
		/// or ctDest is actually a typereference superclass.
		/// </summary>
		public static bool IsAssignableTo ( ICompiledType2 ctSrc, ICompiledType2 ctDest )
		{
			Debug.Assert ( ctSrc != null && ctDest != null );
			// Checked only in debug builds. IsCompatible is called without a context.
			return ctSrc.IsCompatible ( ctDest, null );
		}

		#endregion
	}
}
