/*
 * Shows read-only HTML documentation for a library object, a POU signature or a property in an
 * embedded WebBrowser. Each Initialize overload builds a complete page as a string, writes it to a
 * single temp file shared by every call, and navigates the browser to that file; the file is
 * deleted when the control's handle is destroyed. Copy and Select All are offered to the host both
 * directly and through the string-keyed CallFunction protocol, and both routes end in the MSHTML
 * document. The event methods are forwarded to a provider component created in the constructor.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

using Microsoft.Win32;

using mshtml;

#endregion

namespace PELTELOR.ElreVia.LibManEditor
{
	public partial class DocumentationView : UserControl, ILibManEditorViewHasExtendedFunctions, IGenericInterfaceExtensionProvider
	{
		#region Fields (static, private)

		/// <summary>
		/// Identifies the component that the constructor asks ComponentManager for; the event
		/// methods forward to it.
		/// </summary>
		private static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");

		/// <summary>
		/// These command identifiers are matched in CanExecuteStandardCommand and
		/// ExecuteStandardCommand; every other GUID is treated as unsupported.
		/// </summary>
		private static readonly Guid GUID_EDITCOPY				= new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
		private static readonly Guid GUID_EDITSELECTALL			= new Guid("{1C36CA5E-E26D-4edc-9AB7-C7D87690C328}");		
		
		#endregion
		
		#region Fields (instance, private)

		/// <summary>
		/// Null until the first Initialize call. After that it holds one path that every later page
		/// overwrites, and OnHandleDestroyed deletes it.
		/// </summary>
		private string _stTempFileName;
		/// <summary>
		/// Stays null when the provider could not be created, and then AttachToEvent,
		/// DetachFromEvent and RaiseEvent throw NotImplementedException.
		/// </summary>
		private IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;
		
		#endregion

		public DocumentationView()
		{
			InitializeComponent();
			
			// Any failure to create or cast the provider is swallowed, so building the control
			// never fails because of it.
			try {
				_baseGenericInterfaceExtensionProvider = (IGenericInterfaceExtensionProvider)ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
			}
			catch {
			}
		}
		
		#region Methods (instance, internal)

		/// <summary>
		/// Builds the page for a plain object or folder. A null or empty name throws, while a null
		/// docuProperty just leaves the body paragraph empty.
		/// </summary>
		internal void Initialize(IDocumentationProperty docuProperty, string stObjectName, bool bIsFolder)
		{
			if (string.IsNullOrEmpty(stObjectName))
				throw new ArgumentNullException("stObjectName");
				
			LStringBuilder st = new LStringBuilder();
			st.AppendLine("<html>");
			st.AppendLine("<head>");
			st.AppendLine("<meta http-equiv='Content-Type' content='text/html; charset=UTF-8' />");
			st.AppendLine("</head>");
			st.AppendLine("<body>");
			st.AppendLine("<font face='Tahoma, Arial' size='-1'>");
			st.AppendLine("<p style='background-color:rgb(224,224,224)'>");
			// Folders get a localized title word before the bold name; other objects show only the
			// name.
			if (bIsFolder) {
				st.AppendFormat("{0} <strong>{1}</strong>", 
					SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FolderObjectTitle"),
					WebUtility.HtmlEncode(stObjectName));
			}
			else {
				st.AppendFormat("<strong>{0}</strong>",
					WebUtility.HtmlEncode(stObjectName));
			}
			st.AppendLine("</p>");
			st.AppendLine("<p>");
			// The documentation text is inserted without HTML encoding, so markup it contains is
			// rendered by the browser, unlike the encoded name above.
			st.AppendLine((docuProperty != null) ? docuProperty.Documentation : string.Empty);
			st.AppendLine("</p>");
			st.AppendLine("</font>");
			st.AppendLine("</body>");
			st.AppendLine("</html>");
			
			// The temp path is created lazily and then kept, so repeated calls reuse one file
			// instead of creating a new one each time.
			if (_stTempFileName == null) {
				_stTempFileName = Path.GetTempFileName();
			}
			// Overwrites the whole file, replacing the previous page before the browser reloads
			// it.
			File.WriteAllText(_stTempFileName, st.ToString());			
			
			_webBrowser.Navigate(_stTempFileName);
		}
		
		/// <summary>
		/// Dispatches to the signature page or the property page. When both are set, the signature
		/// wins, and when neither is set it throws.
		/// </summary>
		internal void Initialize(SignatureOrPropertyInfo signOrPropInfo)
		{
			if (signOrPropInfo == null)
				throw new ArgumentNullException("signOrPropInfo");
				
			if (signOrPropInfo.Signature != null) {
				Initialize(signOrPropInfo.Signature);
			}
			else if (signOrPropInfo.PropertyInfo != null) {
				Initialize(signOrPropInfo.PropertyInfo);
			}
			else {
				throw new ArgumentNullException("signOrVar");
			}
		}

		/// <summary>
		/// Builds a header line, an optional documentation paragraph and, unless a return type was
		/// shown, a table of selected variables.
		/// </summary>
		private void Initialize(ISignature signature)
		{
			LStringBuilder st = new LStringBuilder();
			st.AppendLine("<html>");
			st.AppendLine("<head>");
			st.AppendLine("<meta http-equiv='Content-Type' content='text/html; charset=UTF-8' />");
			st.AppendLine("</head>");
			st.AppendLine("<body>");
			st.AppendLine("<font face='Tahoma, Arial' size='-1'>");
			st.AppendLine("<p style='background-color:rgb(224,224,224)'>");
			// The header reads as the POU type word, the visibility word and then the bold encoded
			// name.
			st.AppendFormat("{0} {1} <strong>{2}</strong>", Common.GetPOUTypeString(signature), Common.GetVisibilityString(signature), WebUtility.HtmlEncode(signature.OrgName));

			// Only signatures that also implement ISignature2 can show base and interface clauses.
			ISignature2 signature2 = signature as ISignature2;
			if (signature2 != null) {
				if (signature2.BaseExpression != null) {
					st.AppendFormat(" EXTENDS <strong>{0}</strong>", WebUtility.HtmlEncode(((IExprement)signature2.BaseExpression).ToString()));
				}
				if (signature2.InterfaceExpressions != null) {
					// The first interface is prefixed with IMPLEMENTS and later ones with a comma.
					// For two interfaces A and B this gives " IMPLEMENTS <strong>A</strong>,
					// <strong>B</strong>".
					for (int i = 0; i < signature2.InterfaceExpressions.Length; i++) {
						if (i == 0) {
							st.AppendFormat(" IMPLEMENTS <strong>{0}</strong>", WebUtility.HtmlEncode(((IExprement)signature2.InterfaceExpressions[i]).ToString()));
						}
						else {
							st.AppendFormat(", <strong>{0}</strong>", WebUtility.HtmlEncode(((IExprement)signature2.InterfaceExpressions[i]).ToString()));
						}
					}
				}
			}

			bool bHasReturnValue = false;
			// For a method with at least one variable, the type of All[0] is shown as the return
			// type after a colon; this assumes that slot holds the return value.
			if (signature.GetFlag(SignatureFlag.HF_IMETHOD) && (signature.All.Length > 0)) {
				st.AppendFormat(" : {0}", WebUtility.HtmlEncode(signature.All[0].Type.ToString()));
				bHasReturnValue = true;
			}

			st.AppendLine("</p>");

			// Ggf. noch den Doku-Kommentar anzeigen.

			if (signature.HasAttribute("''DOCU__COMMENT") || signature.HasAttribute("''NORMAL__COMMENT")) {
				st.AppendLine("<p>");
				// A documentation comment takes precedence over a normal comment, and only one of
				// them is shown; either is inserted unencoded.
				if (signature.HasAttribute("''DOCU__COMMENT")) {
					st.AppendLine(signature.GetAttributeValue("''DOCU__COMMENT"));
				}
				else if (signature.HasAttribute("''NORMAL__COMMENT")) {
					st.AppendLine(signature.GetAttributeValue("''NORMAL__COMMENT"));
				}
				st.AppendLine("</p>");
			}

			// Falls die Übersicht primär nur ein Return-Parameter ist, nicht über Variablen gehen (keine undokumentierte
			// Variable "output").
			if (!bHasReturnValue) {
				st.AppendLine("<p>");
				st.AppendLine("<table style='border:1px solid rgb(0,0,0); border-collapse:collapse'>");
				
				st.AppendLine("<tr>");
				st.AppendLine("<td valign='top' style='padding-left:8px; padding-right:8px; background-color:rgb(224,224,224); border-bottom-style:solid; border-bottom-width:1px; border-bottom-color:rgb(192,192,192);'><font size='-1'>" + Strings.ColumnName + "</font></td>");
				st.AppendLine("<td valign='top' style='padding-left:8px; padding-right:8px; background-color:rgb(224,224,224); border-bottom-style:solid; border-bottom-width:1px; border-bottom-color:rgb(192,192,192);'><font size='-1'>" + Strings.ColumnType + "</font></td>");
				st.AppendLine("<td valign='top' style='padding-left:8px; padding-right:8px; background-color:rgb(224,224,224); border-bottom-style:solid; border-bottom-width:1px; border-bottom-color:rgb(192,192,192);'><font size='-1'>" + Strings.ColumnInheritedFrom + "</font></td>");
				st.AppendLine("<td valign='top' style='padding-left:8px; padding-right:8px; background-color:rgb(224,224,224); border-bottom-style:solid; border-bottom-width:1px; border-bottom-color:rgb(192,192,192);'><font size='-1'>" + Strings.ColumnAddress + "</font></td>");
				st.AppendLine("<td valign='top' style='padding-left:8px; padding-right:8px; background-color:rgb(224,224,224); border-bottom-style:solid; border-bottom-width:1px; border-bottom-color:rgb(192,192,192);'><font size='-1'>" + Strings.ColumnInitial + "</font></td>");
				st.AppendLine("<td valign='top' style='padding-left:8px; padding-right:8px; background-color:rgb(224,224,224); border-bottom-style:solid; border-bottom-width:1px; border-bottom-color:rgb(192,192,192);'><font size='-1'>" + Strings.ColumnComment + "</font></td>");
				st.AppendLine("</tr>");

				// A header row with six localized column titles; each data row below fills the
				// same six cells in this order.
				IList<VariableInfo> varIn, varOut, varInOut, varLocal;
				// Variables come back grouped by kind, and only the varLocal group is enumerated
				// for rows.
				Common.GetAllVariables(signature, out varIn, out varOut, out varInOut, out varLocal);
				foreach (VariableInfo varInfo in varLocal) {
					// Variables hidden from the GUI never get a row.
					if (VisibilityUtil.IsHiddenVariable(varInfo.Variable, GUIHidingFlags.All)) {
						continue;
					}
					// A variable gets a row if it is constant, input, output, in-out or reserved.
					// In an enumeration or a struct signature every non-hidden variable gets a
					// row.
					if ((varInfo.Variable.GetFlag(VarFlag.VF_CONSTANT)) || (varInfo.Variable.GetFlag(VarFlag.VF_INPUT)) || (varInfo.Variable.GetFlag(VarFlag.VF_OUTPUT)) || (varInfo.Variable.GetFlag(VarFlag.VF_INOUT)) || (varInfo.Variable.GetFlag(VarFlag.VF_RESERVED)) || (signature.POUType == Operator.xEnumeration) || (signature.GetFlag(SignatureFlag.HF_STRUCT))) {
						st.AppendLine("<tr>");
						st.AppendLine("<td valign='top' style='padding-left:8px; padding-right:8px; border-bottom-style:solid; border-bottom-width:1px; border-bottom-color:rgb(192,192,192);'><font size='-1'><b>" + WebUtility.HtmlEncode(varInfo.Variable.OrgName) + "</b></font></td>");
                        string stType = string.Empty;
						if (varInfo.Variable.Type != null) {
							if (varInfo.Variable.Type is IEnumType2) {
								stType = ((IEnumType2)varInfo.Variable.Type).BaseType.ToString(); // To hide the enum values, access the BaseType.
							}
							else {
								stType = varInfo.Variable.Type.ToString();
							}
						}
                        st.AppendLine("<td valign='top' style='padding-left:8px; padding-right:8px; border-bottom-style:solid; border-bottom-width:1px; border-bottom-color:rgb(192,192,192);'><font size='-1'><font size='-1'>" + WebUtility.HtmlEncode(stType) + "</font></td>");
						// Missing values become empty strings, so each row always has all six
						// cells.
						string stInheritedFrom = (varInfo.InheritedFrom != null) ? varInfo.InheritedFrom : string.Empty;
                        st.AppendLine("<td valign='top' style='padding-left:8px; padding-right:8px; border-bottom-style:solid; border-bottom-width:1px; border-bottom-color:rgb(192,192,192);'><font size='-1'><font size='-1'>" + WebUtility.HtmlEncode(stInheritedFrom) + "</font></td>");
						string stAddress = (varInfo.Variable.Address != null) ? varInfo.Variable.Address.ToString() : string.Empty;
                        st.AppendLine("<td valign='top' style='padding-left:8px; padding-right:8px; border-bottom-style:solid; border-bottom-width:1px; border-bottom-color:rgb(192,192,192);'><font size='-1'><font size='-1'>" + WebUtility.HtmlEncode(stAddress) + "</font></td>");
						// The initial value is shown as its expression text.
						string stInitial = (varInfo.Variable.Initial != null) ? ((IExprement)varInfo.Variable.Initial).ToString() : string.Empty;
                        st.AppendLine("<td valign='top' style='padding-left:8px; padding-right:8px; border-bottom-style:solid; border-bottom-width:1px; border-bottom-color:rgb(192,192,192);'><font size='-1'><font size='-1'>" + WebUtility.HtmlEncode(stInitial) + "</font></td>");
						string stComment = (varInfo.Variable.Comment != null) ? varInfo.Variable.Comment.ToString() : string.Empty; // Get the unformatted comment via call of ToString() => otherwise the new line characters are replaced by space characters.
						st.AppendLine("<td valign='top' style='padding-left:8px; padding-right:8px; border-bottom-style:solid; border-bottom-width:1px; border-bottom-color:rgb(192,192,192);'><font size='-1'><font size='-1'>" + WebUtility.HtmlEncode(stComment) + "</font></td>");
						st.AppendLine("</tr>");
					}
				}
				
				st.AppendLine("</table>");
				st.AppendLine("</p>");
			}
			st.AppendLine("</font>");
			st.AppendLine("</body>");
			st.AppendLine("</html>");
			
			// Uses the same shared temp file as the other overloads.
			if (_stTempFileName == null) {
				_stTempFileName = Path.GetTempFileName();
			}
			File.WriteAllText(_stTempFileName, st.ToString());
			_webBrowser.Navigate(_stTempFileName);
		}
		
		/// <summary>
		/// Builds a header showing the property name, its type and its accessors, followed by an
		/// optional documentation paragraph.
		/// </summary>
		private void Initialize(PropertyInfo propertyInfo)
		{
			LStringBuilder st = new LStringBuilder();
			st.AppendLine("<html>");
			st.AppendLine("<head>");
			st.AppendLine("<meta http-equiv='Content-Type' content='text/html; charset=UTF-8' />");
			st.AppendLine("</head>");
			st.AppendLine("<body>");
			st.AppendLine("<font face='Tahoma, Arial' size='-1'>");
			
			string stGetter = string.Empty;
			if (propertyInfo.Variable.HasAttribute(CompileAttributes.ATTRIBUTE_GET)) {
				// Trim drops the trailing space when the visibility string is empty, leaving just
				// "GET".
				stGetter = "GET " + Common.GetVisibilityString(propertyInfo.GetterVisibility);
				stGetter = stGetter.Trim();
			}
			
			string stSetter = string.Empty;
			if (propertyInfo.Variable.HasAttribute(CompileAttributes.ATTRIBUTE_SET)) {
				stSetter = "SET " + Common.GetVisibilityString(propertyInfo.SetterVisibility);
				stSetter = stSetter.Trim();
			}

			// The accessors are combined into parentheses, for example "(GET, SET)" when both
			// exist or "(GET)" for a getter only. With no accessor the text is empty.
			string stAttributes;
			if (propertyInfo.Variable.HasAttribute(CompileAttributes.ATTRIBUTE_GET) && propertyInfo.Variable.HasAttribute(CompileAttributes.ATTRIBUTE_SET)) {
				stAttributes = string.Format("({0}, {1})", stGetter, stSetter);
			}
			else if (propertyInfo.Variable.HasAttribute(CompileAttributes.ATTRIBUTE_GET)) {
				stAttributes = string.Format("({0})", stGetter);
			}
			else if (propertyInfo.Variable.HasAttribute(CompileAttributes.ATTRIBUTE_SET)) {
				stAttributes = string.Format("({0})", stSetter);
			}
			else {
				stAttributes = string.Empty;
			}
			
			st.AppendLine("<p style='background-color:rgb(224,224,224)'>");
			// Convert.ToString returns an empty string for a null type, so the type slot is left
			// blank instead of throwing.
			st.AppendFormat("PROPERTY <strong>{0}</strong>: {1} <em>{2}</em>", WebUtility.HtmlEncode(propertyInfo.Variable.OrgName), WebUtility.HtmlEncode(Convert.ToString(propertyInfo.Variable.Type)), stAttributes);
			st.AppendLine("</p>");

			// Uses the same comment precedence as the signature page: the documentation comment is
			// preferred over the normal comment.
			if (propertyInfo.Variable.HasAttribute("''DOCU__COMMENT") || propertyInfo.Variable.HasAttribute("''NORMAL__COMMENT")) {
				st.AppendLine("<p>");
				if (propertyInfo.Variable.HasAttribute("''DOCU__COMMENT")) {
					st.AppendLine(propertyInfo.Variable.GetAttributeValue("''DOCU__COMMENT"));
				}
				else if (propertyInfo.Variable.HasAttribute("''NORMAL__COMMENT")) {
					st.AppendLine(propertyInfo.Variable.GetAttributeValue("''NORMAL__COMMENT"));
				}
				st.AppendLine("</p>");
			}
	
			st.AppendLine("</font>");
			st.AppendLine("</body>");
			st.AppendLine("</html>");
			
			if (_stTempFileName == null) {
				_stTempFileName = Path.GetTempFileName();
			}
			File.WriteAllText(_stTempFileName, st.ToString());
			_webBrowser.Navigate(_stTempFileName);
		}

		#endregion
		
		#region Methods (instance, public)

		#region ILibManEditorViewHasExtendedFunctions Members

		/// <summary>
		/// Queries whether a standard command is supported.
		/// </summary>
		/// <param name="commandGuid">A Guid identifying the command.</param>
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			// Asks MSHTML whether Copy is currently possible. With no loaded document the answer
			// is false.
			if (commandGuid == GUID_EDITCOPY) {
				IHTMLDocument2 iHtmlDoc = (_webBrowser.Document != null) ? _webBrowser.Document.DomDocument as IHTMLDocument2 : null;
				return (iHtmlDoc != null) && iHtmlDoc.queryCommandEnabled("Copy");
			}
			else if (commandGuid == GUID_EDITSELECTALL) {
				IHTMLDocument2 iHtmlDoc = (_webBrowser.Document != null) ? _webBrowser.Document.DomDocument as IHTMLDocument2 : null;
				return (iHtmlDoc != null) && iHtmlDoc.queryCommandEnabled("SelectAll");
			}

			// Every GUID except the two edit commands is unsupported.
			return false;
		}

		/// <summary>
		/// Executes a standard command identified by a Guid.
		/// </summary>
		/// <param name="commandGuid">A Guid identifying the command.</param>
		public void ExecuteStandardCommand(Guid commandGuid)
		{
			// Document is used without a null check, so this relies on a loaded page, which
			// CanExecuteStandardCommand checks first.
			if (commandGuid == GUID_EDITCOPY) {
				_webBrowser.Document.ExecCommand("Copy", false, null);
			}
			else if (commandGuid == GUID_EDITSELECTALL) {
				_webBrowser.Document.ExecCommand("SelectAll", false, null);
			}
		}
		
		#endregion
		
		/// <summary>
		/// The base handler runs first, and then the temp page is removed.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);
			
			// Delete errors are ignored. Because the path is kept, a later Initialize writes the
			// file again at the same location.
			if (_stTempFileName != null) {
				try {
					File.Delete(_stTempFileName);
				}
				catch {
				}
			}
		}
		
		#region IGenericInterfaceExtensionProvider Members

		/// <summary>
		/// Forwards to the base provider when one exists; otherwise it throws.
		/// </summary>
		public void AttachToEvent(string stEvent, GenericEventDelegate callback)
		{
			if (_baseGenericInterfaceExtensionProvider != null) {
				_baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
				return;
			}
			
			throw new NotImplementedException();
		}

		public void DetachFromEvent(string stEvent, GenericEventDelegate callback)
		{
			if (_baseGenericInterfaceExtensionProvider != null) {
				_baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
				return;
			}
			
			throw new NotImplementedException();
		}

		public void RaiseEvent(string stEvent, System.Xml.XmlDocument eventData)
		{
			if (_baseGenericInterfaceExtensionProvider != null) {
				_baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
				return;
			}
			
			throw new NotImplementedException();
		}

		#endregion
		
		#region ILibManEditorViewHasExtendedFunctions Members

		/// <summary>
		/// Only the two command names are reported, and the comparison is case-sensitive.
		/// </summary>
		public bool IsFunctionAvailable(string stFunction)
		{
			if (stFunction == null)
				throw new ArgumentNullException("stFunction");

			switch (stFunction) {
			case "CanExecuteStandardCommand":
			case "ExecuteStandardCommand":
				return true;
			
			default:
				return false;
			}
		}

		/// <summary>
		/// Expects the root of functionData to have a commandGuid child whose text is a GUID
		/// string. The answer is returned inside an Output element.
		/// </summary>
		public System.Xml.XmlDocument CallFunction(string stFunction, System.Xml.XmlDocument functionData)
		{
			if (stFunction == null)
				throw new ArgumentNullException("stFunction");
			else if (functionData == null)
				throw new ArgumentNullException("functionData");
			
			XmlDocument xmlOutput = new XmlDocument();
			// The Output root is created up front, so unknown function names still return an empty
			// Output document.
			xmlOutput.AppendChild(xmlOutput.CreateElement("Output"));
			switch (stFunction) {
			case "CanExecuteStandardCommand":
				{
					Guid commandGuid = new Guid(functionData.DocumentElement["commandGuid"].InnerText);
					// XmlConvert writes the boolean as "true" or "false" in lower case.
					xmlOutput.DocumentElement.InnerText = System.Xml.XmlConvert.ToString(CanExecuteStandardCommand(commandGuid));
				}
				break;
			
			case "ExecuteStandardCommand":
				{
					Guid commandGuid = new Guid(functionData.DocumentElement["commandGuid"].InnerText);
					// Execution returns no value, so the Output element stays empty.
					ExecuteStandardCommand(commandGuid);
				}
				break;
			}
			
			return xmlOutput;
		}
		
		#endregion
		
		#endregion
	}
}
