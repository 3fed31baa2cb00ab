/*
 * Holds the launch settings for one external program: file name, arguments, window flag, extra
 * environment variables and a list of exit-code rules. ProcessInfo parses these settings from XML
 * and exposes them to a property grid. It swaps the editors of its two array properties for array
 * editors built on concrete element types. Each ProcessExit rule has an optional code, an error
 * flag and a localized message that is resolved through the package string table. StoreInfo is a
 * separate read-only holder for a SKU number.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.Core.OnlineHelp;
using System.ComponentModel;
using System.Linq;
using System.Drawing.Design;
using System.ComponentModel.Design;

namespace PELTELOR.ElreVia.PackageManagement
{
	internal class ProcessInfo : AbstractCustomTypeDescriptor, IProcessInfo2
	{
		private string _stFileName;
		private string _stArguments;
		private bool _bCreateNoWindow;
		private IDictionary<string, string> _environmentVariables;

		#region Konstruktoren

		/// <summary>
		/// Only FileName is required; every other child element has a default, so a minimal block
		/// contains just FileName.
		/// </summary>
		internal ProcessInfo(XmlElement element, Package package)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			XmlHelper.CheckAllowedElementsNoAttributes(element, "FileName", "Arguments",
				"CreateNoWindow", "EnvironmentVariable", "Exit");

			this.FileName = XmlHelper.GetRequiredSingleElement(element, "FileName").InnerText;
			XmlElement elemArguments = XmlHelper.GetOptionalSingleElement(element, "Arguments");
			if (elemArguments != null)
				this.Arguments = elemArguments.InnerText;
			else
				this.Arguments = string.Empty;

			// A window is suppressed unless CreateNoWindow is given as false.
			this.CreateNoWindow = XmlHelper.GetOptionalBoolElement(element, "CreateNoWindow", true);

			// The XML order is kept, and that order matters to callers that match exit codes,
			// where the first matching code wins.
			XmlElement[] exitElements = XmlHelper.GetOptionalMultipleElements(element, "Exit");
			this.Exits = Array.ConvertAll(exitElements,
				delegate(XmlElement el) { return new ProcessExit(el, package); });

			// If the same Name appears more than once, the later Value overwrites the earlier one,
			// so the dictionary holds one entry per name.
			this.EnvironmentVariables = new Dictionary<string,string>();
			foreach(XmlElement envVar in XmlHelper.GetOptionalMultipleElements(element, "EnvironmentVariable"))
			{
				XmlHelper.CheckAllowedAttributes(envVar, "Name", "Value");
				XmlHelper.CheckAllowedElements(envVar);

				string stName = XmlHelper.GetRequiredStringAttribute(envVar, "Name");
				string stValue = XmlHelper.GetRequiredStringAttribute(envVar, "Value");
				this.EnvironmentVariables[stName] = stValue;
			}
			// Builds the grid-facing Variable array once from the dictionary. Later sets of
			// EnvironmentVariablesList or EnvironmentVariables do not update each other inside
			// this class.
			this._variables = Array.ConvertAll(this.EnvironmentVariables.ToArray(), 
				delegate(KeyValuePair<string, string> envvar) { return new Variable(envvar.Key, envvar.Value); });
		}

		/// <summary>
		/// Designer constructor: only CreateNoWindow gets a value (true, matching the XML default);
		/// FileName, Arguments, EnvironmentVariables and Exits stay null until they are set.
		/// </summary>
		internal ProcessInfo()
		{
			this._bCreateNoWindow = true;
		}

		#endregion

		#region IProcessInfo

		[LocalizedDescriptionAttribute("PropertyGridProcessInfoDescriptionAttributeFileName")]
		[Mandatory(MandatoryCheckType.String)]
		[LocalizedDisplayNameAttribute("PropertyGridProcessInfoDisplayNameAttributeFileName")]
		public string FileName
		{
			get
			{
				return this._stFileName;
			}
			set
			{
				this._stFileName = value;
			}
		}

		[LocalizedDisplayNameAttribute("PropertyGridProcessInfoDisplayNameAttributeArguments")]
		[LocalizedDescriptionAttribute("PropertyGridProcessInfoDescriptionAttributeArguments")]
		public string Arguments 
		{
			get
			{
				return this._stArguments;
			}

			set
			{
				this._stArguments = value;
			}
		}

		[LocalizedDisplayNameAttribute("PropertyGridProcessInfoDisplayNameAttributeCreateNoWindow")]
		[LocalizedDescriptionAttribute("PropertyGridProcessInfoDescriptionAttributeCreateNoWindow")]
		public bool CreateNoWindow 
		{
			get
			{
				return this._bCreateNoWindow;
			}
			set
			{
				this._bCreateNoWindow = value;
			}
		}

		[Browsable(false)]
		public IDictionary<string, string> EnvironmentVariables 
		{
			get
			{
				return (Dictionary<string, string>)this._environmentVariables;
			}
			set
			{
				this._environmentVariables = value;
			}
		}

		private Variable[] _variables;

		[Browsable(true)]
		[LocalizedDescriptionAttribute("PropertyGridProcessInfoDescriptionAttributeEnvironmentVariable")]
		[RefreshProperties(RefreshProperties.All)]
		[LocalizedDisplayNameAttribute("PropertyGridProcessInfoDisplayNameAttributeEnvironmentVariable")]
		public Variable[] EnvironmentVariablesList
		{
			get
			{
				return this._variables;
			}
			set
			{
				this._variables = value;
			}
		}

		[Browsable(true)]
		[LocalizedDescriptionAttribute("PropertyGridProcessInfoDescriptionAttributeExit")]
		[RefreshProperties(RefreshProperties.All)]
		[SerializeAs("Exit")]
		[LocalizedDisplayNameAttribute("PropertyGridProcessInfoDisplayNameAttributeExit")]
		public IProcessExit[] Exits { get; set; }

		#endregion

		#region IContainerObject Member

		public bool AcceptsChild(object child)
		{
			return false;
		}

		#endregion

		#region AbstractCustomTypeDescriptor Member

		/// <summary>
		/// Rebuilds the property list for the grid, leaving every property unchanged except Exits
		/// and EnvironmentVariablesList.
		/// </summary>
		protected override PropertyDescriptorCollection GetCustomProperties(Attribute[] attributes)
		{
			PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this, attributes, true);
			PropertyDescriptorCollection customPdc = new PropertyDescriptorCollection(new PropertyDescriptor[0]);

			foreach (PropertyDescriptor pd in pdc)
			{
				// Exits is declared with the interface element type IProcessExit, so the
				// descriptor and ArrayEditor are given the concrete ProcessExit[] type to supply
				// element instances the editor can create.
				if (pd.Name == "Exits")
				{
					customPdc.Add(new CustomPropertyDescriptor(pd,
						typeof(ProcessExit[]),
						new ArrayEditor(typeof(ProcessExit[])),
						new CustomArrayConverter()));
				}
				else if (pd.Name == "EnvironmentVariablesList")
				{
					customPdc.Add(new CustomPropertyDescriptor(pd,
						typeof(Variable[]),
						new ArrayEditor(typeof(Variable[])),
						new CustomArrayConverter()));
				}
				else
				{
					customPdc.Add(pd);
				}
			}

			return customPdc;
		}

		#endregion

		#region IHasAssociatedInformation Member

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_Innstallation.htm";
		}

		#endregion
	}

	[Serializable]
	[TypeConverter(typeof(ProcessExitConverter)),
		Editor(typeof(PopupEditor), typeof(UITypeEditor))]
	internal class ProcessExit : IProcessExit
	{
		/// <summary>
		/// The package is required because the Message text is looked up in its string table.
		/// </summary>
		public ProcessExit(XmlElement element, Package package)
		{
			if (element == null)
				throw new ArgumentNullException("element");
			if (package == null)
				throw new ArgumentNullException("package");
			XmlHelper.CheckAllowedElementsNoAttributes(element, "Code", "IsError", "Message");

			// The default value marks the Code element as absent, which leaves Code null so the
			// entry acts as the catch-all rule. A Code written with exactly that value is treated
			// the same way.
			int nCode = XmlHelper.GetOptionalIntElement(element, "Code", -4711);
			if (nCode != -4711)
				this.Code = nCode;

			// An exit rule counts as an error unless IsError is given as false.
			this.IsError = XmlHelper.GetOptionalBoolElement(element, "IsError", true);
			this.Message = XmlHelper.GetOptionalLocalizedStringElement(element, "Message",
				string.Empty, package.StringTable);
		}

		/// <summary>
		/// Parameterless construction leaves Code null, IsError false and Message null, unlike the
		/// XML defaults, where IsError is true.
		/// </summary>
		public ProcessExit()
		{
		}

		public ProcessExit(int? nCode, bool bIsError, ILocalizedString lstMessage)
		{
			this.Code = nCode;
			this.IsError = bIsError;
			this.Message = lstMessage;
		}

		#region IProcessExit-Members

		[TypeConverter(typeof(IntConverter)), 
			LocalizedDescriptionAttribute("PropertyGridProcessExitDescriptionAttributeCode"),
			Browsable(true), 
			LocalizedDisplayNameAttribute("PropertyGridProcessExitDisplayNameAttributeCode")]
		public int? Code { get; set; }

		[LocalizedDisplayNameAttribute("PropertyGridProcessExitDisplayNameAttributeIsError"),
			LocalizedDescriptionAttribute("PropertyGridProcessExitDescriptionAttributeIsError"),
			Browsable(true)]
		public bool IsError { get; set; }

		[LocalizedDisplayNameAttribute("PropertyGridProcessExitDisplayNameAttributeMessage"),
			LocalizedDescriptionAttribute("PropertyGridProcessExitDescriptionAttributeMessage"),
			Browsable(true)]
		[TypeConverter(typeof(LocalizedStringConverter))]
		public ILocalizedString Message { get; set; }
		#endregion
	}

	/// <summary>
	/// Holds a SKU number that is fixed at construction and has no setter.
	/// </summary>
	internal class StoreInfo : IStoreInfo
	{
		private string _sKUNumber;

		internal StoreInfo(string sKUNumber)
		{
			_sKUNumber = sKUNumber;
		}

		public string SKUNumber
		{
			get
			{
				return this._sKUNumber;
			}
		}
	}

}
