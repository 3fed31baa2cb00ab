/*
 * Inserts into the POU selected in the project tree the methods its implemented interfaces or base
 * type require, using an implementation language the user picks in a dialog. Enabled and IsVisible
 * both look up the POU's signature in the precompile context of its parent application or PLC
 * logic object and require interface expressions or a base expression. ExecuteBatch takes a single
 * boolean argument, and only true opens the language dialog. A frame window is required, so the
 * command cannot run headless.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.PlcLogicObject;

namespace PELTELOR.ElreVia.POUObject
{
	[AssociatedOnlineHelpTopic(@"core.ObjectCommands.Objects.chm::/Implement_interfaces.htm")]
	[TypeGuid("{33A0DD76-F43A-4e2c-BBC6-113810643A0A}")]
	public class ImplementInterfacesCommand : IStandardCommand2
	{
		/// <summary>
		/// Words under which the command is invoked in batch mode.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string [] { "object", "implementinterfaces" };
		private static readonly Guid GUID_OBJECTCOMMANDCATEGORY = new Guid("{02ABB186-7154-49dd-9B61-6357AC0D60EE}");
		
		public void AddedToUI()
		{
		}
		
		public void RemovedFromUI()
		{
		}
		
		#region ICommand Members

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND;}
		}
		
		public Guid Category
		{
			get { return GUID_OBJECTCOMMANDCATEGORY; }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Command_ImplementInterfaces_Description"); }
		}
		
		public void ExecuteBatch(string[] arguments)
		{
			// Check arguments
			if (arguments == null) throw new ArgumentNullException("arguments");
			// Exactly one argument is allowed; zero or two or more throw before parsing.
			if (arguments.Length < 1) throw new BatchTooFewArgumentsException(BatchCommand, arguments.Length, 1);
			if (arguments.Length > 1) throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 1);
			
			bool bDisplayTargetSelectionDlg = false;			
			try
			{
				// bool.Parse accepts "True" or "false" in any letter case; other text, such as
				// "1", becomes BatchWrongArgumentTypeException for index 0.
				bDisplayTargetSelectionDlg = bool.Parse(arguments[0]);
			}
			catch
			{
				throw new BatchWrongArgumentTypeException(BatchCommand, 0, typeof(bool).FullName);
			}
			
			if (SystemInstances.Engine.Frame == null)
			{
				throw new BatchInteractiveException(BatchCommand);
			}
			
			// With false, the command ends here after its checks and changes nothing.
			if (bDisplayTargetSelectionDlg)
			{
				IMetaObjectStub curMOS = CurrentPOUMetaObjectStub;
				if (curMOS != null)
				{
					SelectImplementationLanguageDialog dlg = new SelectImplementationLanguageDialog(false);
					// Cancel, or OK without a chosen factory, leaves the POU unchanged.
					if (dlg.ShowDialog(SystemInstances.FrameForm) == System.Windows.Forms.DialogResult.OK
					    && dlg.Factory != null
					   )
					{
						// A false result means no methods were inserted, and the user is told so.
						if (!InterfaceHelper.CompleteInterfaceMethods(null, dlg.Factory, curMOS))
						{
							string stInfo = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoMethodsFound");
							SystemInstances.Engine.MessageService.Information(stInfo);
						}
					}
				}
			}	
		}

		public System.Drawing.Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Command_ImplementInterfaces_Name"); }
		}

		public System.Drawing.Icon SmallIcon
		{
			get { return null; }
		}

		public string ToolTipText
		{
			get { return Name; }
		}
		
		public bool Enabled
		{	
			get { 
				IMetaObjectStub mosPou = CurrentPOUMetaObjectStub;
				if (mosPou != null)
				{
					ISignature2 sig = GetPOUSignature(mosPou);
					// Enabled is stricter than IsVisible: the signature must also be a
					// Declaration, and it must list interfaces or name a base.
					if(sig != null && sig.POUType == Operator.Declaration)
					{
						IExpression[] ieList = sig.InterfaceExpressions;
						if((ieList != null && ieList.Length > 0) || sig.BaseExpression != null)
						{
							return true;
						}
					}					
				}
				return false;
				
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			// Shown only in context menus and only when the selected POU's signature lists
			// interfaces or names a base.
			if(bContextMenu)
			{
				ISignature2 sig2 = GetPOUSignature(CurrentPOUMetaObjectStub);
				if(sig2 != null)
				{
					IExpression[] ieList = sig2.InterfaceExpressions;
					if((ieList != null && ieList.Length > 0) || sig2.BaseExpression != null)
					{
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Create the batch arguments.
		/// </summary>
		/// <returns>An array of strings containing the batch arguments.</returns>
		public string[] CreateBatchArguments()
		{
			// Passes false, so a batch run built from these arguments skips the dialog.
			return CreateBatchArguments(false);
		}
		
		/// <summary>
		/// Create the batch arguments.
		/// </summary>
		/// <returns>An array of strings containing the batch arguments.</returns>
		public string[] CreateBatchArguments(bool bInvokedFromContextMenu)
		{
			// bool.ToString gives "True" or "False", which ExecuteBatch reads back through
			// bool.Parse.
			return new string[] { bInvokedFromContextMenu.ToString() };
		}
		
		private IMetaObjectStub CurrentPOUMetaObjectStub
		{
			get
			{
				IProject curPrj = SystemInstances.Engine.Projects.PrimaryProject;
				if (curPrj == null) return null;
				ISVNode[] svNodes = curPrj.SelectedSVNodes;
				if (svNodes == null || svNodes.Length == 0) return null;
				// Only the first selected node is considered; a folder, or a node whose object
				// type is not an IPOUObject, yields null.
				if (svNodes[0].IsFolder) return null;
				IMetaObjectStub mosPou = svNodes[0].GetMetaObjectStub();
				if (typeof(IPOUObject).IsAssignableFrom(mosPou.ObjectType))
					return mosPou;
				return null;
			}
		}
		private ISignature2 GetPOUSignature(IMetaObjectStub mos)
		{		
			if (mos != null && typeof(IPOUObject).IsAssignableFrom(mos.ObjectType))
			{
				Guid guidContext = Guid.Empty;
				// The precompile context is keyed by the parent's Guid when the parent is an
				// application or PLC logic object, and by Guid.Empty otherwise.
				if (mos.ParentObjectGuid != Guid.Empty)
				{
					IMetaObjectStub mosParent = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
					Debug.Assert(mosParent != null);
					
					if (typeof(IApplicationObject).IsAssignableFrom(mosParent.ObjectType))
						guidContext = mosParent.ObjectGuid;
					else if  (typeof(IPlcLogicObject).IsAssignableFrom(mosParent.ObjectType))
						guidContext = mosParent.ObjectGuid;
				}
				
				IPreCompileContext precompileContext = SystemInstances.LanguageModelMgr.GetPrecompileContext(guidContext);
				if (precompileContext != null)
					return precompileContext.GetSignature(mos.ObjectGuid) as ISignature2;
			}
			return null;
		}
		#endregion
	}
}
