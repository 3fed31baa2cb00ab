using System;

using System.Windows.Forms;
using _3S.ElreVia.Device;
using _3S.ElreVia.DeviceEditor;
using _3S.ElreVia.DeviceObject;
using _3S.ElreVia.DeviceScan;
using _3S.ElreVia.Ethercat;

[assembly: System.CLSCompliant(true)]
