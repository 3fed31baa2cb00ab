/*
 * A family of library-manager exceptions whose shared base builds Message from a localized format
 * string. The string is looked up under the concrete class name, and the wrapped exception's
 * message is filled in when one is present. Subclasses without their own data rely entirely on
 * that lookup. The others override Message to format their own fields, either through the engine
 * resource manager or directly from Strings properties.
 */
using System;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.LibManObject
{
    public abstract class ManagedLibraryException : ApplicationException
    {
        /// <summary>
        /// The optional cause. Only its Message is used. It is not passed to ApplicationException,
        /// so InnerException stays null.
        /// </summary>
        private Exception _reason;

        public ManagedLibraryException(Exception reason)
        {
            _reason = reason;
        }

        /// <summary>
        /// The resource key is GetType().Name, so each subclass needs a resource entry named
        /// exactly like the class, and renaming a class changes its key. With a cause, {0} receives
        /// the cause's message. Without one, the format is returned unformatted, so any placeholder
        /// in it stays literal.
        /// </summary>
        public override string Message
        {
            get
            {
                string stFormat = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), GetType().Name);
                if (null != _reason) return string.Format(stFormat, _reason.Message);
                return stFormat;
            }
        }
    }

    /// <summary>
    /// Carries the cause of a failed load. Its message is filled into the class's resource text.
    /// </summary>
    public class ManagedLibraryLoadException : ManagedLibraryException
    {
        public ManagedLibraryLoadException(Exception reason)
            : base(reason)
        { }
    }

    /// <summary>
    /// Exceptions that carry no data take their whole message from the resource entry named after
    /// the class.
    /// </summary>
    public class ManagedLibraryNoProjectInfoException : ManagedLibraryException
    {
        public ManagedLibraryNoProjectInfoException()
            : base(null)
        { }
    }

    public class ManagedLibraryNoTitleException : ManagedLibraryException
    {
        public ManagedLibraryNoTitleException()
            : base(null)
        { }
    }

    public class ManagedLibraryNoVersionException : ManagedLibraryException
    {
        public ManagedLibraryNoVersionException()
            : base(null)
        { }
    }

    public class ManagedLibraryNoCompanyException : ManagedLibraryException
    {
        public ManagedLibraryNoCompanyException()
            : base(null)
        { }
    }

    public class ManagedLibraryUnknownLicensingFirmCodeException : ManagedLibraryException
    {
        public ManagedLibraryUnknownLicensingFirmCodeException()
            : base(null)
        { }
    }

    public class ManagedLibraryUnknownLicensingProductCodeException : ManagedLibraryException
    {
        public ManagedLibraryUnknownLicensingProductCodeException()
            : base(null)
        { }
    }

    /// <summary>
    /// Bypasses the name-keyed lookup. The firm code fills {0} and the product code fills {1} of
    /// the Strings property.
    /// </summary>
    public class LibraryLicenseProtectionDongleException : ManagedLibraryException
    {
        private int _firmCode;
        private int _productCode;

        public LibraryLicenseProtectionDongleException(int firmCode, int productCode)
            : base(null)
        {
            _firmCode = firmCode;
            _productCode = productCode;
        }

        public override string Message
        {
            get { return string.Format(Strings.LibraryLicenseProtectionDongleException, _firmCode, _productCode); }
        }
    }

    public class ManagedLibraryReferencesUnmanagedLibraryException : ManagedLibraryException
    {
        public ManagedLibraryReferencesUnmanagedLibraryException()
            : base(null)
        { }
    }

    /// <summary>
    /// The parameterless constructor leaves the library name empty, so the placeholder in the
    /// resource text formats as an empty string.
    /// </summary>
    public class ManagedLibraryNotInstalledException : ManagedLibraryException
    {
        private string _stLibrary = string.Empty;

        public ManagedLibraryNotInstalledException()
            : base(null)
        { }

        public ManagedLibraryNotInstalledException(string stLibrary)
            : base(null)
        {
            _stLibrary = stLibrary;
        }

        public override string Message
        {
            get
            {
                string stFormat = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), GetType().Name);
                return string.Format(stFormat, _stLibrary);
            }
        }
    }

    /// <summary>
    /// The cause goes to the base class, but the Message override formats only the library name.
    /// The firm and product codes are available to callers only through the properties.
    /// </summary>
    public class ManagedLibraryNotLicensedException : ManagedLibraryException
    {
        private string _library;
        private int _firmCode;
        private int _productCode;

        public ManagedLibraryNotLicensedException(string library, int firmCode, int productCode, Exception reason)
            : base(reason)
        {
            _library = library;
            _firmCode = firmCode;
            _productCode = productCode;
        }

        public string Library { get { return _library; } }
        public int FirmCode { get { return _firmCode; } }
        public int ProductCode { get { return _productCode; } }
        public override string Message
        {
            get { return string.Format(Strings.ManagedLibraryNotLicensedException, _library); }
        }
    }

    public class ManagedLibraryDependencyCycleException : ManagedLibraryException
    {
        public ManagedLibraryDependencyCycleException()
            : base(null)
        { }
    }

    public class PlaceholderLibraryNotResolvedException : ManagedLibraryException
    {
        private string _stPlaceholderName;

        public PlaceholderLibraryNotResolvedException(string stPlaceholderName)
            : base(null)
        {
            _stPlaceholderName = stPlaceholderName;
        }

        public override string Message
        {
            get
            {
                string stFormat = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), GetType().Name);
                return string.Format(stFormat, _stPlaceholderName);
            }
        }
    }

    public class ManagedLibraryWrongExtensionException : ManagedLibraryException
    {
        private string _stRequiredExtension;

        public ManagedLibraryWrongExtensionException(string stRequiredExtension)
            : base(null)
        {
            _stRequiredExtension = stRequiredExtension;
        }

        /// <summary>
        /// The value fills {0} of the "WrongExtension" entry, not of an entry named after this
        /// class.
        /// </summary>
        public override string Message
        {
            get
            {
                string stFormat = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WrongExtension");
                //"WrongExtension" is used here instead of the name of the class, because the guid entry ManagedLibraryWrongExtensionException
                //was already defined in an old version of the Strings.resx file.
                return string.Format(stFormat, _stRequiredExtension);
            }
        }
    }

    /// <summary>
    /// The library name fills {0} of the resource entry named after the class.
    /// </summary>
    public class ManagedLibraryIsInBlacklistException : ManagedLibraryException
    {
        private string _library;
        
        public ManagedLibraryIsInBlacklistException(string library) : base(null)
        {
            _library = library;
        }

        public override string Message
        {
            get
            {
                string stFormat = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), GetType().Name);
                return string.Format(stFormat, _library);
            }
        }
    }

    /// <summary>
    /// The Message passes the library, the library checked against and the error text, in that
    /// order, as {0}, {1} and {2}.
    /// </summary>
    public class ManagedLibraryIncompatibleException : ManagedLibraryException
    {
        private string _library;
        private string _checkedAgainstLibrary;
        private string _error;

        public ManagedLibraryIncompatibleException(string library, string checkedAgainstLibrary, string error) : base(null)
        {
            _library = library;
            _checkedAgainstLibrary = checkedAgainstLibrary;
            _error = error;
        }

        public override string Message
        {
            get { return string.Format(Strings.ManagedLibraryIncompatibleException, _library, _checkedAgainstLibrary, _error); }
        }
    }
}
