/*
 * Writes one extra POU, the frame manager initialization program, as an XML pou element. When the
 * nested helper is constructed, it builds a frame table from the data server object's meta object
 * and the data sources' selections. Its interface getter declares arrays sized from counted frame
 * data and lets each call tree node write its declarations. Its body getter lets each node write
 * its statements, then initializes g_DataServerFrameManager. The interface has to be read before
 * the body, because the body reuses the frame count that the interface computed.
 */
using System;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DataSourceObject;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject.Obsolete
{
    /// <summary>
    /// Repräsentation des Datenquellenobjektes in dem "Late" POU, das erst gegen Ende des Kompilierens
    /// generiert wird. 
    /// </summary>
    internal class DataServerLateLanguageModel_Textual : DataServerLanguageModelBase_Textual
    {
		#region constructor

		internal DataServerLateLanguageModel_Textual(DataServerObject dso, XmlWriter xmlwriter)
			: base(dso, xmlwriter)
		{
		}


		#endregion

		#region interface methods

		/// <summary>
		/// Generierung des sprachabhängigen Quellcodes in der für Late-Pous abliegenden Codefragment-Datei (vgl PlcLogicObject)
		/// </summary>
		internal void Generate()
		{
			LanguageModelHelper lmh = new LanguageModelHelper(_dso);
			
			// C# evaluates arguments left to right, so InitFbFrameManagerInterface fills
			// _nFrameData before InitFbFrameManagerBody uses it.
			CreateSlotPOU("__DataServerInitFrameManager", lmh.InitFbFrameManagerInterface,
										lmh.InitFbFrameManagerBody, 2500,
										true);
		}

        private void CreateSlotPOU(string stName, string stInterface, string stBody, int iSlotNum, bool bOnlineChangeSlot)
        {
            _xmlWriter.WriteStartElement("pou");
            _xmlWriter.WriteAttributeString("id", XmlConvert.ToString(LMGuids[stName]));
            _xmlWriter.WriteAttributeString("name", stName);
            if (bOnlineChangeSlot)
                _xmlWriter.WriteAttributeString("online_change_slot", XmlConvert.ToString(iSlotNum));

            _xmlWriter.WriteElementString("interface", stInterface);
            _xmlWriter.WriteElementString("body", stBody);
            _xmlWriter.WriteEndElement();
        }
        
        #endregion

		#region class definition 'LanguageModelHelper'

		///<summary>hilfsklasse...</summary>
        private class LanguageModelHelper : LanguageModelHelper_Base
		{
			#region constructor

			public LanguageModelHelper(DataServerObject dso)
				: base(dso)
			{
                // The cast requires the created component to implement
                // IVisualObjectSearchAlgorithms2; the selections are gathered in data source
                // order.
                IVisualObjectSearchAlgorithms2 algorithms = (IVisualObjectSearchAlgorithms2)ComponentManager.Singleton.CreateInstance(
                    Guids.VisualObjectSearchAlgorithms);

                IDataSourceSelection[] arrSelections = new IDataSourceSelection[_dataSourceObjects.Length];
                for (int i = 0; i < _dataSourceObjects.Length; i++)
                    arrSelections[i] = _dataSourceObjects[i].Selection;

                // The frame table is first built from the object's meta object, then adjusted for
                // the data server items of all selections.
                _callTreeNodes = Common.CreateFrameTable(_obj.MetaObject, algorithms);
                Common.UpdateFrameTableForDataServerItems(_callTreeNodes, arrSelections);
			}

			#endregion

			#region fields

            private IVisualCallTreeNode[] _callTreeNodes;
            /// <summary>
            /// Starts at zero, is increased only inside the interface getter, and sizes both
            /// __arrFrameData and the Initialize call written by the body getter.
            /// </summary>
            private int _nFrameData;


			#endregion


			#region properties

 			public string InitFbFrameManagerInterface
			{
				get
				{
					_sbTemp.Append("{implicit on}\r\n{attribute 'hide'}" + 
                        "{attribute 'call_after_global_init_slot':='500'}\r\n");
					_sbTemp.AppendFormat("PROGRAM {0}\r\n", "__DataServerInitFrameManager");
                    _sbTemp.Append("VAR\r\n");

					// Nothing is declared unless there are data sources and a non-empty frame
					// table.
					if (HasDataSources && _callTreeNodes != null && _callTreeNodes.Length > 0)
					{
                        _sbTemp.Append("\r\n");
                        int nFrameObjects = 0;
                        // Each node adds its counts to the running totals passed by reference;
                        // totals of 3 frame data and 2 frame objects give ARRAY[0..2] and
                        // ARRAY[0..1].
                        foreach (IVisualCallTreeNode node in _callTreeNodes)
                            node.CountFrameData(ref _nFrameData, ref nFrameObjects);

                        _sbTemp.AppendFormat("__arrFrameData : ARRAY[0..{0}] OF {1};\r\n", 
                            _nFrameData-1,    
                            "DataServer_StructFrameRegistrationData");


                        _sbTemp.AppendFormat("__arrReplacementInfo : ARRAY[0..{0}] OF {1};\r\n", 
                                nFrameObjects-1,
                                "Data_Server.Dataserver_Interfaces.DataServer_StructReplacementInfo");

						foreach (IVisualCallTreeNode node in _callTreeNodes)
                            node.CreateDeclCode(_sbTemp);
					}

					_sbTemp.Append("END_VAR\r\n");
					_sbTemp.Append("{implicit off}\r\n"); 

					return GetReturnValue();
				}
			}

			public string InitFbFrameManagerBody
			{
				get
				{
					_sbTemp.Append("{implicit on}\r\n");
					// Same guard as in the interface, so the body only refers to arrays that were
					// declared.
					if (HasDataSources && _callTreeNodes != null && _callTreeNodes.Length > 0)
					{
						_sbTemp.Append("\r\n");
						foreach (IVisualCallTreeNode node in _callTreeNodes)
                            node.CreateBodyCode(_sbTemp);

						_sbTemp.AppendFormat("{0}.Initialize(ADR(__arrFrameData), {1});\r\n",
							"g_DataServerFrameManager",
							_nFrameData);

                        // The generated code assigns the data server and frame manager to the two
                        // Elem interface variables only when g_ElemDataServerItf is defined at
                        // compile time.
                        _sbTemp.AppendFormat("{{IF defined(variable:g_ElemDataServerItf)}}\r\n" +
                                "\t                                g_ElemDataServerItf := {0};\r\n" +
                                "                                    g_ElemDataServerFrameManagerItf := {1};\r\n" +
                                "                                {{END_IF}}\r\n" +
                                "                                ", 
                                "g_DataServer", 
                                "g_DataServerFrameManager");
					}
					
					_sbTemp.Append("{implicit off}\r\n");
                    return GetReturnValue();
				}
			}
			#endregion

		}
        #endregion
        
    }
}
