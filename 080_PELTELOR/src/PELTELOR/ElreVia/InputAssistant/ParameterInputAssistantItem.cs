/*
 * Wraps one data element of a device parameter as an input assistant entry. The constructor
 * receives the element path from the root element down to the target. The last element supplies
 * the display name, the data element and the initial selectability. GetParamName folds the whole
 * path, together with project, device, connector and parameter id, into a qualified name that
 * starts with "param::". Description and type are read from the data element on every access, and
 * the id, module type, instance and bit offset are exposed through IParameterInputAssistantItem.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel.Design;
using PELTELOR.ElreVia.Core;
using System.Drawing;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.InputAssistant {
    #region class ParameterInputAssistantItem 
    internal class ParameterInputAssistantItem : InputAssistantItemBase, IParameterInputAssistantItem
    {
        private IDataElement4 _elem;
        private Icon _icon;
		private Boolean _bSelectable;
        private Int64 _lId;
        private UInt32 _uiModuleType;
        private UInt32 _uiInstance;

        /// <summary>
        /// elemPath must not be empty, because both the base call and GetParamName read its
        /// elements.
        /// </summary>
        public ParameterInputAssistantItem(Int32 nProj, Guid gdDevice, IDataElement4[] elemPath, Int32? iConnectorId, Int64 lId, UInt32 uiModuleType, UInt32 uiInstance)
            : base(null, elemPath[elemPath.Length - 1].VisibleName, GetParamName(nProj, gdDevice, iConnectorId, lId, elemPath), false)
        {
            Debug.Assert(elemPath.Length > 0);
            _elem = elemPath[elemPath.Length - 1];
			// Only elements that have a base type start out selectable; the setter can change this
			// later.
			_bSelectable = _elem.HasBaseType;
            _lId = lId;
            _uiModuleType = uiModuleType;
            _uiInstance = uiInstance;

            _icon = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.InputAssistant.Resources.VarSmall.ico");
        }

        private static String GetParamName(Int32 nProj, Guid gdDevice, Int32? iConnectorId, Int64 lId, IDataElement4[] elemPath)
        {
            Debug.Assert(elemPath.Length > 0);
            String stDevice = SystemInstances.ObjectMgr.GetDottedFullName(nProj, gdDevice);
            // The connector id is written in lowercase hex, so 10 gives "a". Without a connector
            // the segment is "/".
            String stConnector = (!iConnectorId.HasValue) ? "/" : iConnectorId.Value.ToString("x");

            String stNameString = "";
            String stVisibleNameString = elemPath[0].VisibleName;

            // The loop starts at 1. The first element contributes only its visible name, and each
            // later element appends ".Identifier" to the name part and ".VisibleName" to the
            // visible part.
            for (Int32 i = 1; i < elemPath.Length; i++)
            {
                stNameString = stNameString + "." + elemPath[i].Identifier;
                stVisibleNameString = stVisibleNameString + "." + elemPath[i].VisibleName;
            }

            // Example: device full name "Dev", no connector, id 255, and a path of A then B with
            // identifier "b". Tracing the format gives "param::Dev:/:ff.b:A.B".
            return String.Format("param::{0}:{1}:{2:x}{3}:{4}", stDevice, stConnector, lId, stNameString, stVisibleNameString);
        }
        #region IInputAssistantItem Members

        public override String Comment
        {
            get
            {
                return DataElement.Description;
            }
        }

        /// <summary>
        /// Builds a new HTML page on every read. The body is the data element's description in a
        /// small Tahoma font.
        /// </summary>
        public override String HtmlDocumentation
        {
            get
            {
                LStringBuilder lsb = new LStringBuilder();
                lsb.AppendLine("<meta http-equiv=\"content-type\" content=\"text/html; charset=UTF-8\">");
                lsb.AppendLine(@"<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.0 Transitional//EN"">");
                lsb.AppendLine(@"<html>");
                lsb.AppendLine(@"<body>");
                lsb.AppendLine(@"<font face='Tahoma, Arial' size='-1'>");
                lsb.AppendLine(DataElement.Description);
                lsb.AppendLine(@"</font>");
                lsb.AppendLine(@"</body>");
                lsb.AppendLine(@"</html>");

                return lsb.ToString();
            }
        }

        public override Icon Icon
        {
            get
            {
                return _icon;
            }
        }

        public override Boolean Selectable
        {
            get
            {
                return _bSelectable;
            }
            set
            {
                _bSelectable = value;
            }
        }

        public override String Type
        {
            get
            {
                return DataElement.GetTypeString();
            }
        }

        #endregion

        public IDataElement DataElement
        {
            get { return _elem; }
        }

        /// <summary>
        /// The element's bit offset is cast to Int32.
        /// </summary>
        public Int32 BitOffset
        {
            get { return (Int32)_elem.GetBitOffset(); }
        }

        public Int64 Id
        {
            get { return _lId; }
        }

        public UInt32 ModuleType
        {
            get { return _uiModuleType; }
        }

        public UInt32 Instance
        {
            get { return _uiInstance; }
        }

        public override void AddIntelliSenseItems(String stAccessPath, Dictionary<String, IInputAssistantItem> items)
        {
            if (stAccessPath == null)
                return;

            // An empty path or "." lists this entry under its name, unless that name is already
            // taken.
            if (stAccessPath == String.Empty || stAccessPath == ".")
            {
                if (items.ContainsKey(Name) == false)
                    items[Name] = this;
            }
			else
			{
                String[] stArray = stAccessPath.Split('.');
                // The comparison ignores case, so "MOTOR" and "motor" both match "Motor". A
                // non-matching first segment stops here without visiting the children.
                if (String.Equals(stArray[0], Name.ToUpper(), StringComparison.InvariantCultureIgnoreCase))
				{
                    String stRest;
                    // "Motor.Speed" leaves "Speed" for the children, and a bare "Motor" leaves the
                    // empty string, so the children list themselves.
                    if (stArray.Length > 1)
                        stRest = stAccessPath.Remove(0, stArray[0].Length + 1);
                    else
                        stRest = stAccessPath.Remove(0, stArray[0].Length);

                    foreach (IInputAssistantItem2 m in GetItems())
					{
                        if (m != null)
                            m.AddIntelliSenseItems(stRest, items);
					}
				}
			}
        }

        public override void FillChildren()
        {
        }

        public override bool GetFlag(ItemFlags itemFlag)
        {
            return false;
        }

        public override string GVLPrefix 
        {
            get { return null; }
        }
    } 
    #endregion //class ParameterInputAssistantItem 
}
