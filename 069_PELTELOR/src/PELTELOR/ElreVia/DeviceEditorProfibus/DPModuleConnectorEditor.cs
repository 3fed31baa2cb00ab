/*
 * Builds the page list for a DP module connector. A user-parameter page is added unless the filter
 * hides the user-parameter component of the extended parameter data. An F-parameter page is added
 * when that component is not hidden and the connector holds a non-empty F-parameter block. Each
 * page gets its own factory over the same helper and symbolic-values id, differing only in the
 * boolean passed.
 */
using System;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorProfibus.Util;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	internal class DPModuleConnectorEditor : DPConnectorEditor
	{
        public DPModuleConnectorEditor(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)		
		{
            var helper = new DPEditorPageHelper(this);

            // user-paremeter
            IUsrPrmFactory factoryziel = null;
            DPModuleParametersPage page = null;

            // Fsafety-parameter
            IUsrPrmFactory factoryzielF = null;
            DPFParameterPage pageF = null;

            String[] path = { UsrPrmDataComponents.userParameter.Name };
            String[] path2 = { UsrPrmDataComponents.FParameter.Name };

            // A null filter shows everything; the filter returning true hides the page.
            if (paramFilter == null || paramFilter(ModuleParams.ExtPrmData.Id, path) == false)
            {           
                factoryziel = new ModuleUsrPrmFactory(helper, ModuleParams.SymbolicValues.Id, false);
                page = new DPModuleParametersPage(this, factoryziel);
            }

            if (paramFilter == null || paramFilter(ModuleParams.ExtPrmData.Id, path2) == false)
            {
                // The parameter is read from the passed connector because the helper's lookups go
                // through the editor frame, which is still null while the constructor runs.
                var parameter = connector.HostParameterSet.GetParameter((uint)ModuleParams.ExtPrmData.Id);
                if (parameter != null)
                {
                    // extuserprmdata
                    var f_parameter = helper.GetComponent(parameter, UsrPrmDataComponents.FParameter.Name);

                    // A component with bit size zero gets no page. For example, ExtPrmData with an
                    // FParameter block of size 0 gives only the user page.
                    if (f_parameter != null && f_parameter.GetBitSize() > 0) // schmeiße unnötige (hartkodiert auf F-Parameter) ab
                    {
                        factoryzielF = new ModuleUsrPrmFactory(helper, ModuleParams.SymbolicValues.Id, true); // mit Filter auf Fsafety
                        pageF = new DPFParameterPage(this, factoryzielF);                          
                    }
                }
            }


            //************* zusammen packen *****************************
            if (page != null)
            {
                if (pageF == null)
                {
                    _pages = new IDPEditorPage[] { page };
                }
                else
                {
                    _pages = new IDPEditorPage[] { page, pageF };
                }
            }
            else if (pageF != null)
            {
                _pages = new IDPEditorPage[] { pageF };
            }
            else
            {
                _pages = new IDPEditorPage[] { };
            }
            return;
		}


        private static Guid GUID_SAFETYCONNECTOR = new Guid("{c487c7ed-4480-43ff-a0c4-fb5336be6ddf}");

	}
}
