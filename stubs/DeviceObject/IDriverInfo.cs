// Part of the stand-in for the platform: the driver settings of a device (IDeviceObject2.DriverInfo),
// the family of their versions as far as the parts use them.
using System;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDriverInfo
    {
        /// <summary>The libraries that the driver requires.</summary>
        IRequiredLibsList RequiredLibs { get; }
    }

    public interface IDriverInfo2 : IDriverInfo
    {
        /// <summary>The application whose task updates the I/Os of the device.</summary>
        Guid IoApplication { get; set; }

        /// <summary>The description lets the user choose that application.</summary>
        bool CanSetIoApplication { get; }

        /// <summary>The position (for Select in the device editor) of a part of the driver settings.</summary>
        long GetPositionId(DriverInfoPosition position);
    }

    /// <summary>The parts of the driver settings that have a position in the device editor.</summary>
    public enum DriverInfoPosition
    {
        PlcOptions
    }

    /// <summary>What the outputs do when the PLC stops or resets.</summary>
    public enum StopResetBehaviour
    {
        SetSafeValue,
        HoldCurrentValue,
        RunUserProgram
    }

    /// <summary>The state of the additional parameters of a device's settings.</summary>
    public enum AdditionalParameterEnum
    {
        NotAvailable,
        Disabled,
        Enabled,
        EnabledButLocked
    }

    public interface IDriverInfo3 : IDriverInfo2
    {
        /// <summary>The description allows scanning the bus below the device (Scan for Devices).</summary>
        bool DeviceScanSupported { get; }

        /// <summary>A scanned device can be made to identify itself (blink).</summary>
        bool DeviceIdentifySupported { get; }

        /// <summary>A scanned device can be given its address (nominate).</summary>
        bool DeviceNominateSupported { get; }

        /// <summary>A scanned device's description can be uploaded from it.</summary>
        bool DeviceUploadDescriptionSupported { get; }
    }

    public interface IDriverInfo4 : IDriverInfo3
    {
        /// <summary>The application whose task updates the I/Os of the device.</summary>
        Guid IoApplication { get; }

        bool UpdateIOsInStop { get; }

        StopResetBehaviour StopResetBehaviourSetting { get; set; }

        /// <summary>The program that runs at stop or reset with RunUserProgram.</summary>
        string StopResetBehaviourUserProgram { get; set; }
    }

    public interface IDriverInfo5 : IDriverInfo4
    {
        new bool UpdateIOsInStop { get; set; }

        /// <summary>The task that runs the bus cycle of the device (its object and its name).</summary>
        Guid BusCycleTaskGuid { get; set; }

        string BusCycleTask { get; set; }
    }

    public interface IDriverInfo6 : IDriverInfo5
    {
        /// <summary>Whether all I/Os are mapped whether the application uses them or not.</summary>
        bool PlcAlwaysMapping { get; set; }
    }

    public interface IDriverInfo7 : IDriverInfo6
    {
        bool CreateForceVariables { get; set; }
    }

    public interface IDriverInfo8 : IDriverInfo7
    {
        bool EnableDiagnosis { get; set; }
    }

    public interface IDriverInfo9 : IDriverInfo8
    {
        AdditionalParameterEnum AdditionalParameterSetting { get; set; }
    }
}
