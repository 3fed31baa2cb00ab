// Part of the stand-in for the platform: the errors of the online layer beside OnlineManagerException:
// a service request that its buffer can't hold, a tag that breaks the alignment, a device that is not
// the one of the project.
using System;
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.Core.Online
{
    public class EndOfBufferException : Exception
    {
        public EndOfBufferException(string stMessage) : base(stMessage)
        {
        }
    }

    public class AlignmentException : Exception
    {
        public AlignmentException(string stMessage) : base(stMessage)
        {
        }
    }

    public class TargetMismatchException : OnlineManagerException
    {
        /// <summary>What of the device's identity differs from the project's.</summary>
        [Flags]
        public enum MismatchReason
        {
            DeviceType = 1,
            DeviceID = 2,
            DeviceVersion = 4,
            Type = DeviceType,
            Id = DeviceID,
            Version = DeviceVersion
        }

        public TargetMismatchException(string stMessage, MismatchReason reason) : base(stMessage)
        {
            Reason = reason;
        }

        public MismatchReason Reason { get; private set; }

        public MismatchReason GetMismatchReason
        {
            get { return Reason; }
        }
    }

    /// <summary>A target mismatch with the identities of the project's device and of the device reached.</summary>
    public class TargetMismatchException2 : TargetMismatchException
    {
        public TargetMismatchException2(string stMessage, IDeviceIdentification projectIdentity, IDeviceIdentification remoteIdentity, string stDeviceName, string stVendorName, MismatchReason reason)
            : base(stMessage, reason)
        {
            ProjectIdentity = projectIdentity;
            RemoteIdentity = remoteIdentity;
            DeviceName = stDeviceName;
            VendorName = stVendorName;
        }

        public IDeviceIdentification ProjectIdentity { get; private set; }

        public IDeviceIdentification RemoteIdentity { get; private set; }

        public string DeviceName { get; private set; }

        public string VendorName { get; private set; }

        /// <summary>The identity of the device reached.</summary>
        public IDeviceIdentification DeviceId
        {
            get { return RemoteIdentity; }
        }

        /// <summary>The identity that the project's settings expect.</summary>
        public IDeviceIdentification DeviceIdSettings
        {
            get { return ProjectIdentity; }
        }
    }

    /// <summary>The values that a prepared value can be besides a value: release a force, release it and
    /// restore the value before.</summary>
    public static class PreparedValues
    {
        public static readonly object Unforce = new object();

        public static readonly object UnforceAndRestore = new object();
    }

    /// <summary>A tag read as the kind it isn't (a data tag's subtags, a complex tag's content).</summary>
    public class TagTypeException : Exception
    {
        public TagTypeException(string stMessage, int nTagId) : base(stMessage)
        {
            TagId = nTagId;
        }

        public int TagId { get; private set; }
    }

    /// <summary>A monitored expression that has no value to give.</summary>
    public class NoMonitoringValueException : OnlineManagerException
    {
        public NoMonitoringValueException(string stMessage) : base(stMessage)
        {
        }
    }

    public class InvalidVarRefException : OnlineManagerException
    {
        public InvalidVarRefException(string stMessage) : base(stMessage)
        {
        }
    }

    /// <summary>An error of the gateway or of its connection.</summary>
    public class GWException : OnlineManagerException
    {
        public GWException(string stMessage) : base(stMessage)
        {
        }
    }

    public class GWNotConnectedException : GWException
    {
        public GWNotConnectedException(string stMessage) : base(stMessage)
        {
        }
    }

    /// <summary>A gateway request while another of its kind runs.</summary>
    public class GWNumRequestsException : GWException
    {
        public GWNumRequestsException(string stMessage) : base(stMessage)
        {
        }
    }

    /// <summary>Gateway parameters that a driver can't take (a value missing, a type unknown).</summary>
    public class GWConnectParamsException : GWException
    {
        public enum Type
        {
            InvalidArgument,
            Unknown
        }

        public GWConnectParamsException(string stMessage, Type type) : base(stMessage)
        {
            ErrorType = type;
        }

        public Type ErrorType { get; private set; }
    }

    /// <summary>A device that has no free channel left.</summary>
    public class DeviceNoMoreChannelsException : OnlineManagerException
    {
        public DeviceNoMoreChannelsException(string stMessage) : base(stMessage)
        {
        }
    }

    public class InvalidOnlineConfigException : OnlineManagerException
    {
        public InvalidOnlineConfigException(string stMessage) : base(stMessage)
        {
        }
    }

    public class AuthenticationFailedException : OnlineManagerException
    {
        public AuthenticationFailedException(string stMessage) : base(stMessage)
        {
        }
    }

    public class DeviceOutOfMemoryException : OnlineManagerException
    {
        public DeviceOutOfMemoryException(string stMessage) : base(stMessage)
        {
        }
    }

    public class GenerateCodeFailedException : OnlineManagerException
    {
        public GenerateCodeFailedException(string stMessage) : base(stMessage)
        {
        }
    }

    /// <summary>The application on the device is not the project's (its name given).</summary>
    public class AppInvalidException : OnlineManagerException
    {
        public AppInvalidException(string stMessage, string stApplicationName) : base(stMessage)
        {
            ApplicationName = stApplicationName;
        }

        public string ApplicationName { get; private set; }
    }

    /// <summary>A download whose references the device can't resolve.</summary>
    public class UnresolvedReferencesException : OnlineManagerException
    {
        public UnresolvedReferencesException(string stMessage, string[] unresolvedReferences) : base(stMessage)
        {
            UnresolvedReferences = unresolvedReferences;
        }

        public string[] UnresolvedReferences { get; private set; }
    }

    /// <summary>Unresolved references with the signatures and library versions that differ.</summary>
    public class UnresolvedReferencesException2 : UnresolvedReferencesException
    {
        public UnresolvedReferencesException2(string stMessage, string[] unresolvedReferences, SignatureMismatch[] signatureMismatches, VersionMismatch[] versionMismatches)
            : base(stMessage, unresolvedReferences)
        {
            SignatureMismatches = signatureMismatches;
            VersionMismatches = versionMismatches;
        }

        public SignatureMismatch[] SignatureMismatches { get; private set; }

        public VersionMismatch[] VersionMismatches { get; private set; }
    }

    /// <summary>A download that needs system applications the device doesn't have.</summary>
    public class UnresolvedSystemApplicationsException : OnlineManagerException
    {
        public UnresolvedSystemApplicationsException(string stMessage, string[] unresolvedSystemApplications) : base(stMessage)
        {
            UnresolvedSystemApplications = unresolvedSystemApplications;
        }

        public string[] UnresolvedSystemApplications { get; private set; }
    }
}
