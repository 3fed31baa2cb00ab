using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Utilities;
using System.IO;
using PELTELOR.ElreVia.CodeMeter;

namespace PELTELOR.ElreVia.LibManObject
{
	#region class ManagedLibrary
	//////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// A managed library installed in <see cref="IManagedLibraryRepository"/>.
	/// </summary>
	/// <remarks>
	/// A managed library is used to be inserted in configurations
	/// as library reference in the IEC language elements manager, and to compile
	/// dependent IEC source code, obeying the included cfg file.
	/// </remarks>
	/// <seealso cref="IPlaceholderLibrary"/>
	/// <seealso cref="ILibraryProfileEntry2"/>
	public class ManagedLibrary : IManagedLibrary3
	{
		#region constants
		/// <summary>
		/// The name of the projectinfo file.
		/// </summary>
		public static readonly string PROJECTINFO_FILENAME = "projectinfo";
		/// <summary>
		/// Name of the file next to the library file that lists one dependency per line.
		/// </summary>
		public static readonly string DEPENDENCIES_FILENAME = "dependencies";
		/// <summary>
		/// The type identifier of the binary archive reader.
		/// </summary>
		private static readonly Guid GUID_BINARYARCHIVEREADER = new Guid("{FC219EFA-AD09-425e-9F61-DD7D291245D0}");
		#endregion

		#region variables
		/// <summary>
		/// The path of the encapsulated *.library file.
		/// </summary>
		private string _stPath;
		/// <summary>
		/// The title of the library, cf. <see cref="IManagedLibrary.Title"/>.
		/// </summary>
		private string _stTitle;
		/// <summary>
		/// The version of the library, cf. <see cref="IManagedLibrary.Version"/>.
		/// </summary>
		private Version _version;
		/// <summary>
		/// The company of the library, cf. <see cref="IManagedLibrary.Company"/>;
		/// </summary>
		private string _stCompany;
		/// <summary>
		/// The default namespace of the library, cf. <see cref="IManagedLibrary.DefaultNamespace"/>.
		/// </summary>
		private string _stDefaultNamespace;
		/// <summary>
		/// The display name of the library, cf. <see cref="IManagedLibrary.DisplayName"/>.
		/// </summary>
		private string _stDisplayName;
		/// <summary>
		/// The categories in which the library is assigned to; cf. <see cref="IManagedLibrary.CategoryNames"/>.
		/// </summary>
		private Guid[] _categoryIds;
		/// <summary>
		/// The CodeMeter Firm Code used for compiling protected libraries.
		/// </summary>
		private uint? _firmCode;
		/// <summary>
		/// The CodeMeter Product Code used for compiling protected libraries.
		/// </summary>
		private uint? _productCode;
		/// <summary>
		/// Defines the URL for license activation.
		/// </summary>
		private string _activationUrl;
		/// <summary>
		/// Defines the E-Mail address for license activation.
		/// </summary>
		private string _activationMail;
		/// <summary>
		/// The project info object stored in projectinfo.
		/// </summary>
		private IProjectInfoObject _projectInfo;
		/// <summary>
		/// The cached dependencies.
		/// </summary>
		private string[] _dependencies;
		#endregion variables

		#region operations
		//////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Creates a managed library from THE FILE IN THE PATH <paramref name="stPath"/>..
		/// </summary>
		/// <param name="stPath">
		/// The path of the managed library file. (Relative to the managed libraries repository).
		/// </param>
		public ManagedLibrary(string stPath)
		{
			// Only the path is stored; all other data is read lazily from the projectinfo file
			// beside it.
			if (stPath == null) { throw new ArgumentNullException("stPath"); }
			_stPath = stPath;
		}
		//////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Constructor for prepared information. This constructor
		/// should be used when information (see also the method parameters) were already read
		/// in the contacting class. Using this constructor avoids to load the library file (*.library)
		/// even if this file does not contain license information.
		/// Note: This constructor does no validation of the given parameters!
		/// </summary>
		/// <param name="stPath">The full path of the library file (*.library).</param>
		/// <param name="stTitle">The name of the library (Information partly stored in the projectinfo file).</param>
		/// <param name="version">The version of the library (Information partly stored in the projectinfo file).</param>
		/// <param name="stCompany">The company providing the library (Information partly stored in the projectinfo file).</param>
		/// <param name="stDefaultNamespace">The default namespace when using the library (Information partly stored in the projectinfo file).</param>
		/// <param name="categoryIds">
		/// The unique identifiers of the library;s categories (Information partly stored in the projectinfo file).
		/// <see cref="IManagedLibrary.CategoryNames"/>.
		/// </param>
		/// <param name="firmCode">The required library's producer code - necessary if the library is protected.</param>
		/// <param name="productCode">The required library's product ID - necessary if the library is protected.</param>
		public ManagedLibrary(string stPath, string stTitle, Version version, string stCompany, string stDefaultNamespace, Guid[] categoryIds, uint? firmCode, uint? productCode, string activationUrl, string activationMail)
			: this(stPath)
		{
			// Values given here are not re-read from projectinfo, since the lazy getters only load
			// fields that are still null. A null argument leaves that field to be loaded on first
			// access.
			_stTitle = stTitle;
			_version = version;
			_stCompany = stCompany;
			_stDefaultNamespace = stDefaultNamespace;
			_categoryIds = categoryIds;
			_firmCode = firmCode;
			_productCode = productCode;
			_activationMail = activationMail;
			_activationUrl = activationUrl;
		}
		#endregion operations

		#region IManagedLibrary Members
		//////////////////////////////////////////////////////////////////////////
		public string Path
		{
			get { return _stPath; }
		}
		//////////////////////////////////////////////////////////////////////////
		public string DisplayName
		{
			get
            {
                if (this._stDisplayName == null)
                {
                    string company = this.Company;
                    if (company == null || company.Trim().Length == 0)
                    {
                        this._stDisplayName = string.Format("{0}, {1}", this.Title, this.Version);
                    }
                    else
                    {
                        this._stDisplayName = string.Format("{0}, {1} ({2})", this.Title, this.Version, company);
                    }
                }
                return this._stDisplayName; 
            }
		}
		//////////////////////////////////////////////////////////////////////////
		public IProjectInfoObject ProjectInfo
		{
			get
			{
				//load projectinfo
				if (_projectInfo == null)
				{
					// projectinfo sits in the same folder as the library file.
					string stProjectInfoPath = System.IO.Path.Combine(
					  System.IO.Path.GetDirectoryName(_stPath),
					  PROJECTINFO_FILENAME
					);
					FileStream stream = null;
					try
					{
						// File or load errors propagate; _projectInfo stays null, so the next
						// access tries again.
						stream = File.OpenRead(stProjectInfoPath);
						IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(
						  ManagedLibrary.GUID_BINARYARCHIVEREADER
						);
						// Only checked in debug builds; a release build fails at the Initialize
						// call instead.
						Debug.Assert(reader != null);
						reader.Initialize(stream);
						_projectInfo = (IProjectInfoObject)reader.Load();
					}
					finally
					{
						if (stream != null)
						{
							stream.Close();
						}
					}
				}
				return _projectInfo;
			}
		}
		//////////////////////////////////////////////////////////////////////////
		public string Company
		{
			get
			{
				if (_stCompany == null)
				{
					// A null value is not cached, so each access reads projectinfo again.
					_stCompany = (string)ProjectInfo.GetValue("Company");
				}
				return _stCompany;
			}
		}
		//////////////////////////////////////////////////////////////////////////
		public string Title
		{
			get
			{
				if (_stTitle == null)
				{
					_stTitle = (string)ProjectInfo.GetValue("Title");
				}
				return _stTitle;
			}
		}
		//////////////////////////////////////////////////////////////////////////
		public Version Version
		{
			get
			{
				if (_version == null)
				{
					_version = ((IVersion)ProjectInfo.GetValue("Version")).ToVersion();
				}
				return _version;
			}
		}
		//////////////////////////////////////////////////////////////////////////
		public string DefaultNamespace
		{
			get
			{
				if (_stDefaultNamespace == null)
				{
					_stDefaultNamespace = (string)ProjectInfo.GetValue("DefaultNamespace");
				}
				// An empty namespace is cached as empty but reported as null.
				return String.Empty == _stDefaultNamespace ? null : _stDefaultNamespace;
			}
		}
		//////////////////////////////////////////////////////////////////////////
		public IManagedLibraryTargetConstraint TargetConstraint
		{
			get { return null; }
		}

		//////////////////////////////////////////////////////////////////////////
		public string[] Dependencies
		{
			get
			{
				if (_dependencies == null)
				{
					string filePath = System.IO.Path.Combine(
					  System.IO.Path.GetDirectoryName(_stPath),
					  ManagedLibrary.DEPENDENCIES_FILENAME
					);
					StreamReader stream = null;
					try
					{
						// A missing file throws; the field stays null and later accesses retry.
						// Each line, blank ones included, becomes one entry.
						stream = new StreamReader(filePath);
						LList<string> deps = new LList<string>();
						string stLine;
						while ((stLine = stream.ReadLine()) != null)
						{
							deps.Add(stLine);
						}
						_dependencies = deps.ToArray();
					}
					finally
					{
						if (stream != null)
						{
							stream.Close();
						}
					}
				}
				return _dependencies;
			}
		}
		//////////////////////////////////////////////////////////////////////////
		public Guid[] CategoryIds
		{
			get
			{
				// This information is cached after the first read.
				if (_categoryIds == null)
				{
					_categoryIds = (Guid[])ProjectInfo.GetValue("LibraryCategoryIds");
				}
				return _categoryIds;
			}
		}
		#endregion

		#region IManagedLibrary2 Members
		//////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Determines if the given managed library represents an existing
		/// library in the file system.
		/// </summary>
		/// <exception cref="FileNotFoundException">Thrown if the projectinfo
		/// or dependencies file could not be found.</exception>
		internal void AssertValidInstallation()
		{
			// Only existence is checked; the contents are not read.
			string stProjectInfoPath = System.IO.Path.Combine(
			  System.IO.Path.GetDirectoryName(_stPath),
			  ManagedLibrary.PROJECTINFO_FILENAME
			);
			string stDependenciesPath = System.IO.Path.Combine(
			  System.IO.Path.GetDirectoryName(_stPath),
			  ManagedLibrary.DEPENDENCIES_FILENAME
			);
			if (!File.Exists(stProjectInfoPath))
			{
                throw new FileNotFoundException("Missing file in the library repository", stProjectInfoPath);
            }
            if (!File.Exists(stDependenciesPath))
            {
                throw new FileNotFoundException("Missing file in the library repository", stDependenciesPath);
            }
		}

		//////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets a value indicating whether a license is required for using this library.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if a license is required for using this library; otherwise, <c>false</c>.
		/// </value>
        public bool LicenseRequired
        {
            get
            {
                uint firmCode;
                uint productCode;
                // The codes are discarded; only whether both are known matters.
                return this.GetRequiredLicenseInfo(out firmCode, out productCode);
            }
        }

		//////////////////////////////////////////////////////////////////////////
        public bool GetRequiredLicenseInfo(out uint firmCode, out uint productCode)
        {
            string activationUrl;
            string activationMail;
            return this.GetRequiredLicenseInfo(out firmCode, out productCode, out activationUrl, out activationMail);
        }

		//////////////////////////////////////////////////////////////////////////
        public bool GetRequiredLicenseInfo(out uint firmCode, out uint productCode, out string activationUrl, out string activationMail)
        {
            // Each value is read from projectinfo once and then cached; values from the prepared
            // constructor take priority.
            if (null == this._firmCode)
            {
                if (this.ProjectInfo.ContainsValue("FirmCode"))
                {
                    // The value is stored boxed as int and must be unboxed as int before
                    // converting; a direct unbox to uint would throw. In the default unchecked
                    // context -1 becomes 4294967295.
                    this._firmCode = (uint)(int)this.ProjectInfo.GetValue("FirmCode");
                }
            }
            if (null == this._productCode)
            {
                if (this.ProjectInfo.ContainsValue("ProductCode"))
                {
                    this._productCode = (uint)(int)this.ProjectInfo.GetValue("ProductCode");
                }
            }

            if (null == this._activationUrl)
            {
                if (this.ProjectInfo.ContainsValue("ActivationUrl"))
                {
                    this._activationUrl = this.ProjectInfo.GetValue("ActivationUrl").ToString();
                }
            }

            if (null == this._activationMail)
            {
                if (this.ProjectInfo.ContainsValue("ActivationMail"))
                {
                    this._activationMail = this.ProjectInfo.GetValue("ActivationMail").ToString();
                }
            }

            // A license is required only when both codes are present; activation URL and mail are
            // reported only then.
            if (this._firmCode.HasValue && this._productCode.HasValue)
            {
                firmCode = this._firmCode.Value;
                productCode = this._productCode.Value; 
                activationUrl = this._activationUrl;
                activationMail = this._activationMail;
                return true;
            }
            else
            {
                firmCode = 0;
                productCode = 0;
                activationUrl = null;
                activationMail = null;
                return false;
            }
        }

		//////////////////////////////////////////////////////////////////////////
        public bool CheckLicense()
        {
            try
            {
                // true means no license is needed or a matching CodeMeter entry was found; the
                // dongle handle is disposed at once since only finding it matters. Any exception,
                // including failure to read projectinfo, counts as a failed check.
                uint firmCode, productCode;

                // firmCode, productCode are ignore if no license is required.
                if (this.GetRequiredLicenseInfo(out firmCode, out productCode))
                {
                    // Checks if the current machine holds a codemeter entry
                    // with the given firmcode/productcode.
                    CodeMeterDongle.FindByProductCode(firmCode, productCode, false).Dispose();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
		#endregion
	}
	#endregion //class ManagedLibrary
}
