using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.IECTextEditor
{
	public partial class IECTextEditor
	{
		/// <summary>
		/// The categories of the input assistant for this editor, or of the completion list
		/// (bIntelliSense), which leaves out the keywords and conversions. A declaration offers the
		/// standard and user-defined types, the functions for initial values and the declaration
		/// keywords; an implementation the variables, the POUs to call, the instance calls, the ST
		/// keywords and the conversions. A category whose plug-in isn't loaded is left out.
		/// </summary>
		private IInputAssistantCategory[] GetInputAssistantCategories(bool bIntelliSense)
		{
			List<IInputAssistantCategory> categories = new List<IInputAssistantCategory>();
			if (IsDeclarationEditor())
			{
				IStandardTypesInputAssistantCategory standardTypes = CreateCategory(GUID_CATEGORY_STANDARDDATATYPES) as IStandardTypesInputAssistantCategory;
				if (standardTypes != null)
				{
					standardTypes.CallbackOperator = OnNewStandardDataTypesAccept;
					categories.Add(standardTypes);
				}
				AddCategory(categories, GUID_CATEGORY_USERDEFTYPES);
				IPOUsInputAssistantCategory functions = CreateCategory(GUID_CATEGORY_POUS) as IPOUsInputAssistantCategory;
				if (functions != null)
				{
					functions.POUTypes = new Operator[] { Operator.Function };
					functions.CallbackSignature = OnDeclarationInputAssistantFunctionCallsAccept;
					categories.Add(functions);
				}
				if (!bIntelliSense)
				{
					AddCategory(categories, GUID_CATEGORY_DECLARATIONKEYWORDS);
				}
			}
			else
			{
				AddCategory(categories, GUID_CATEGORY_VARIABLES);
				IPOUsInputAssistantCategory pous = CreateCategory(GUID_CATEGORY_POUS) as IPOUsInputAssistantCategory;
				if (pous != null)
				{
					pous.POUTypes = new Operator[] { Operator.Program, Operator.Function };
					categories.Add(pous);
				}
				AddCategory(categories, GUID_CATEGORY_INSTANCECALLS);
				if (!bIntelliSense)
				{
					AddCategory(categories, GUID_CATEGORY_STIMPLEMENTATIONKEYWORDS);
					AddCategory(categories, GUID_CATEGORY_CONVERSIONS);
				}
			}
			return categories.ToArray();
		} // GetInputAssistantCategories

		private static void AddCategory(List<IInputAssistantCategory> categories, Guid categoryGuid)
		{
			IInputAssistantCategory category = CreateCategory(categoryGuid);
			if (category != null)
			{
				categories.Add(category);
			}
		} // AddCategory

		private static IInputAssistantCategory CreateCategory(Guid categoryGuid)
		{
			try
			{
				return ComponentManager.Singleton.CreateInstance(categoryGuid) as IInputAssistantCategory;
			}
			catch (TypeNotFoundException)
			{
				return null;
			}
		} // CreateCategory

		/// <summary>
		/// A double click on the value of a BOOL monitored in the text prepares the opposite value;
		/// another double click takes the prepared value back. On a value of another type it asks for
		/// the value to prepare (an IEC literal; empty: none). A value that can't be shown (???) is
		/// not prepared. Elsewhere the text control selects the word as usual.
		/// </summary>
		private void OnMouseDoubleClick(object sender, MouseEventArgs e)
		{
			WatchBox watchBox = GetWatchBox(e.X, e.Y);
			if (watchBox == null || watchBox.OnlineVarRef == null || watchBox.OnlineVarRef.State != PELTELOR.ElreVia.Core.Online.VarRefState.Ok)
			{
				return;
			}
			if (watchBox.OnlineVarRef.Value is bool)
			{
				watchBox.OnlineVarRef.PreparedValue = watchBox.OnlineVarRef.PreparedValue == null ? (object)!(bool)watchBox.OnlineVarRef.Value : null;
			}
			else
			{
				object current = watchBox.OnlineVarRef.PreparedValue ?? watchBox.OnlineVarRef.Value;
				string stText = PrepareValueDialog.Ask(this, watchBox.OnlineVarRef.Expression.ToString(), watchBox.FormatValue(current, false));
				if (stText == null)
				{
					return;
				}
				try
				{
					object value = null;
					TypeClass typeClass = TypeClass.None;
					if (stText.Length > 0)
					{
						SystemInstances.LanguageModelMgr.GetConverterFromIEC().GetLiteralValue(stText, ref value, ref typeClass);
					}
					watchBox.OnlineVarRef.PreparedValue = value;
				}
				catch (Exception ex)
				{
					SystemInstances.Engine.MessageService.Error(ex.Message);
				}
			}
			_synEdControl.InvalidateTokens();
		} // OnMouseDoubleClick
	}
}
