/*
 * Adds, removes and rebuilds FB instance entries under required libraries in the driver info of a
 * remote adapter's used connectors. UpdateInstance deletes the existing library named
 * Strings.ENIPLibName along with its instances. It then calls CreateNewInstance to add it back
 * with values read from scanner parameter 2007. All three methods end silently on any exception,
 * and changes made before the failure stay in place.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP
{
    /// <summary>
    /// Functions to execute commands on the remote adapter specifig FB-instance
    /// </summary>
    public static class RemoteAdapterInstance
    {
        #region Methods

        /// <summary>
        /// Create a new FB instance for the remote adapter in the required library
        /// of its used connector
        /// </summary>
        /// <param name="adapterObject">The Remote Adapter object</param>
        /// <param name="requiredLib">The required library</param>
        /// <param name="sInstanceType">The FB type of the instance</param>
        /// <param name="sFBTypeDiag">The FB type for diagnosis</param>
        /// <param name="sInitMethodName">The name of the init method</param>
        public static void CreateNewInstance(IDeviceObject adapterObject, IRequiredLib requiredLib, string sInstanceType, string sFBTypeDiag, string sInitMethodName)
        {
            // foreach casts every connector to IConnector10 and requiredLib to IRequiredLib4. A
            // failed cast ends the method here with nothing reported.
            try
            {
                foreach(IConnector10 adapterconnector in adapterObject.Connectors)
                {
                    // Every connector that passes CheckChildConnectorUsed gets its own copy of the
                    // library and instance, not just the first one.
                    if (EtherNetIPHelper.CheckChildConnectorUsed(adapterconnector))
                    {
                        // Add the required library to the DDI-device first
                        PELTELOR.ElreVia.DeviceObject.IRequiredLibsList2 adapterlibs = adapterconnector.DriverInfo.RequiredLibs as PELTELOR.ElreVia.DeviceObject.IRequiredLibsList2;
                        adapterlibs.AddRequiredLib(requiredLib.LibName, requiredLib.Vendor, requiredLib.Version, ((IRequiredLib4)requiredLib).Identifier, ((IRequiredLib4)requiredLib).PlaceHolderLib);

                        //look for the newly inserted required library
                        foreach (PELTELOR.ElreVia.DeviceObject.IRequiredLib4 lib in adapterconnector.DriverInfo.RequiredLibs)
                        {
                            // A library is identified by name, version and vendor together. Only
                            // the first match gets the new instance, because the loop breaks after
                            // it.
                            if (lib.LibName.Equals(requiredLib.LibName) && lib.Version.Equals(requiredLib.Version) && lib.Vendor.Equals(requiredLib.Vendor))
                            {
                                PELTELOR.ElreVia.DeviceObject.IFbInstanceList2 instanceroot = (PELTELOR.ElreVia.DeviceObject.IFbInstanceList2)lib.FbInstances;
                                // The instance is named after the adapter object, so each adapter
                                // gets its own variable under the library.
                                PELTELOR.ElreVia.DeviceObject.IFbInstance4 instance = (PELTELOR.ElreVia.DeviceObject.IFbInstance4)instanceroot.AddFbInstance(sInstanceType, adapterObject.MetaObject.Name);
                                instance.Instance.CreateVariable = true;
                                instance.FbNameDiag = sFBTypeDiag;
                                instance.InitMethodName = sInitMethodName;
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// In each used connector, removes at most one FB instance whose FbName equals
        /// sInstanceType from every required library matching requiredLib by name, version and
        /// vendor.
        /// </summary>
        public static void DeleteInstance(IDeviceObject adapterObject, IRequiredLib requiredLib, string sInstanceType)
        {
            try
            {
                foreach (IConnector10 adapterconnector in adapterObject.Connectors)
                {
                    if (EtherNetIPHelper.CheckChildConnectorUsed(adapterconnector))
                    {
                        //look for the required library
                        foreach (PELTELOR.ElreVia.DeviceObject.IRequiredLib4 lib in adapterconnector.DriverInfo.RequiredLibs)
                        {
                            if (lib.LibName.Equals(requiredLib.LibName) && lib.Version.Equals(requiredLib.Version) && lib.Vendor.Equals(requiredLib.Vendor))
                            {
                                PELTELOR.ElreVia.DeviceObject.IFbInstanceList2 instances = (PELTELOR.ElreVia.DeviceObject.IFbInstanceList2)lib.FbInstances;
                                foreach (IFbInstance instance in lib.FbInstances)
                                {
                                    if (instance.FbName.Equals(sInstanceType))
                                    {
                                        // The loop stops right after this removal, so it never
                                        // keeps enumerating a list it has just changed.
                                        instances.RemoveFbInstance(instance);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Removes the library named Strings.ENIPLibName from every used connector of the adapter.
        /// It then creates it again only when the scanner needs an adapter instance and such a
        /// library was found.
        /// </summary>
        public static void UpdateInstance(IDeviceObject adapterObject, IConnector scanner)
        {
            try
            {
                IRequiredLib searchedLib = null;
                foreach (IConnector10 adapterconnector in adapterObject.Connectors)
                {
                    if (EtherNetIPHelper.CheckChildConnectorUsed(adapterconnector))
                    {
                        foreach (IRequiredLib4 searchingLib in adapterconnector.DriverInfo.RequiredLibs)
                        {
                            // Unlike the other methods, this match uses the library name alone,
                            // ignoring version and vendor.
                            if (searchingLib.LibName.Equals(Strings.ENIPLibName))
                            {
                                //delete old instance
                                for (int i = searchingLib.FbInstances.Count - 1; i >= 0; i--)
                                {
                                    ((IFbInstanceList2)searchingLib.FbInstances).RemoveFbInstance(searchingLib.FbInstances[i]);
                                }
                                // The loop above removes instances from the last index down, so
                                // removing one never shifts the index of those still to be
                                // removed. The removed library is kept so it can be added again
                                // with the same identity.
                                searchedLib = searchingLib;


                                PELTELOR.ElreVia.DeviceObject.IRequiredLibsList2 libsList = (PELTELOR.ElreVia.DeviceObject.IRequiredLibsList2)adapterconnector.DriverInfo.RequiredLibs;
                                // break ends the search in this connector only. If several used
                                // connectors have the library, searchedLib ends up holding the
                                // last one.
                                libsList.RemoveRequiredLib(searchingLib);
                                break;
                            }
                        }
                    }
                }

                // if no instances are exist, create new instance and library to target connector
                if (EtherNetIPHelper.ScannerNeedsAdapterInstance(scanner) && searchedLib != null)
                {
                    // read current parameter and insert new instance name
                    IParameter parameterInstanceName = scanner.HostParameterSet.GetParameter(2007L);
                    // These stay empty and no instance is created unless the parameter has at
                    // least three sub-elements.
                    string sInstanceType = "";
                    string sInitMethodName = "";
                    string sFBTypeDiag = "";
                    // The three tests together just mean Count > 2. With two sub-elements nothing
                    // is recreated, and the library removed above stays gone.
                    if (parameterInstanceName.SubElements.Count > 0 && parameterInstanceName.SubElements.Count > 1 && parameterInstanceName.SubElements.Count > 2)
                    {
                        sInstanceType = parameterInstanceName.SubElements[0].Value; // sub element 0 is our FB name.
                        sFBTypeDiag = parameterInstanceName.SubElements[1].Value; // sub element 1 is our FB name for diag
                        sInitMethodName = parameterInstanceName.SubElements[2].Value; // sub element 2 is our init method name
                        // searchedLib came from an IRequiredLib4 loop, so the casts inside
                        // CreateNewInstance succeed. It adds the library back to every used
                        // connector.
                        CreateNewInstance(adapterObject, searchedLib, sInstanceType, sFBTypeDiag, sInitMethodName);
                    }
                }

            }
            catch
            {
                // do nothing
            }
        }

        #endregion
    }
}
