/*
 * A command, usable from menus and as the batch command "recipes updateguids", that scans every
 * object of the primary project. For recipe manager and recipe definition objects, it calls
 * CommandHelper, which regenerates an object's GUIDs when another object of the same type already
 * has the same comparison GUID. A failure on one object does not stop the scan. The full names of
 * failed objects are collected and reported in one error message at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.RecipeManObject
{
		#region class UpdateRecipeGuidsCommand
		[TypeGuid("{2CB3FD15-500C-4A2A-B018-F6C4EE04AB94}")]
		public class UpdateRecipeGuidsCommand : IStandardCommand
		{
				#region IStandardCommand Members

				public string[] CreateBatchArguments()
				{
						return new string[] { };
				}

				public void AddedToUI()
				{
				}

				public void RemovedFromUI()
				{
				}

				public Guid Category
				{
						get { return CommandHelper.RecipeCommandCategory; }
				}

				public string Name
				{
						get { return CommandHelper.UpdateGuidsCommandName; }
				}

				public string Description
				{
						get { return Strings.UpdateGuidsCommand_Description; }
				}

				public string ToolTipText
				{
						get { return Name; }
				}

				public Icon SmallIcon
				{
						get { return null; }
				}

				public Icon LargeIcon
				{
						get { return SmallIcon; }
				}

				public bool Enabled
				{
						get { return true; }
				}

				public bool IsVisible(bool bContextMenu)
				{
						// The command is shown only outside context menus, and only while a
						// primary project is open.
						return !bContextMenu && SystemInstances.Engine.Projects.PrimaryProject != null;
				}

				#endregion

				#region IBatchCommand Members

				/// <summary>
				/// These are the words that invoke the batch form. The command accepts no further
				/// arguments.
				/// </summary>
				private static readonly string[] BATCH_COMMAND = new string[] { "recipes", "updateguids" };
				public string[] BatchCommand
				{
						get { return BATCH_COMMAND; }
				}

				/// <summary>
				/// The argument array must be empty: null throws ArgumentNullException, and any
				/// argument throws BatchTooManyArgumentsException with the count and an allowed
				/// maximum of zero.
				/// </summary>
				public void ExecuteBatch(string[] arguments)
				{
						if (arguments == null)
						{
								throw new ArgumentNullException("arguments");
						}

						if (arguments.Length > 0)
						{
								throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 0);
						}


						int iProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
						Guid[] aguidAll = SystemInstances.ObjectMgr.GetAllObjects(iProjectHandle);

						List<string> failedObjects = new List<string>();
						foreach (Guid guidKey in aguidAll)
						{
								IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, guidKey);

								// Objects are selected by interface assignability, so subtypes of
								// either recipe interface are included. The helper then compares
								// each one only against objects of its exact type.
								if (typeof(IRecipeManObject).IsAssignableFrom(mos.ObjectType)
									|| typeof(IRecipeDefinitionObject).IsAssignableFrom(mos.ObjectType))
								{
										bool bError = false;
										string stError;
										string stFullName;
										// Errors come back through the out parameters, so the loop
										// continues with the remaining objects.
										CommandHelper.DoUpdateGuidsIfNecessary(mos, out bError, out stFullName, out stError);
										if (bError)
										{
												failedObjects.Add(stFullName);
										}
								}
						}

						// No message is shown when every object succeeded. Otherwise the text
						// starts with the localized heading and a blank line, followed by one
						// bullet per failed object name.
						if (failedObjects.Count > 0)
						{
								StringBuilder sbErrorDialogText = new StringBuilder();
								sbErrorDialogText.Append(Strings.UpdateRecipeGuidsFailed_Start);
								sbErrorDialogText.Append(Environment.NewLine);
								sbErrorDialogText.Append(Environment.NewLine);
								for (int i = 0; i < failedObjects.Count; i++)
								{
										sbErrorDialogText.Append("• ");
										sbErrorDialogText.Append(failedObjects[i]);
										sbErrorDialogText.Append(Environment.NewLine);
										const int ERRORS_IN_DIALOG_MAX = 10;
										// The check runs after the entry is appended. Up to 10
										// failures are all listed. With more, the first 10
										// (i = 0..9) are listed, followed by "<...>".
										if (i + 1 >= ERRORS_IN_DIALOG_MAX && i + 1 < failedObjects.Count)
										{
												sbErrorDialogText.Append("• <...>");
												sbErrorDialogText.Append(Environment.NewLine);
												break;
										}
								}
								SystemInstances.Engine.MessageService.Error(sbErrorDialogText.ToString());
						}
				}

				#endregion
		}
		#endregion
}
