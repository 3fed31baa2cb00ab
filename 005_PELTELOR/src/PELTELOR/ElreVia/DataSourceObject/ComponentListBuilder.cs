/*
 * Turns a chain of named, typed components into an XML text. Callers use the shared Instance.
 * StartHeader creates a root component named "Target". Each StartMember adds a member under the
 * current component and makes it current. GenerateCode resets the XML document and writes one Node
 * element per component, from the root down. EndDocument then serializes the document. The builder
 * holds the current component, the document and the element being filled as state, so
 * StartDocument must run before NewNode, and NewNode before the Set calls that write its
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;


using PELTELOR.ElreVia.DataSourceObject.CodeGeneration;

namespace PELTELOR.ElreVia.DataSourceObject
{
    public class ComponentListBuilder
    {
        #region private class Component
        private class Component
        {
            #region private local fields

            /// <summary>
            /// Shared with every member so that GenerateNodeString can write through the builder's
            /// current XML element.
            /// </summary>
            private readonly ComponentListBuilder _builder;
            /// <summary>
            /// Members in the order AddMember created them; GenerateNodeString visits them in that
            /// order.
            /// </summary>
            private readonly List<Component> _members;
            private string _name;
            private string _type;
            private string _fullname;
            private Component _parent;
            #endregion

            #region public Component(ComponentListBuilder builder, string name, string type, Component parent)
            public Component(ComponentListBuilder builder, string name, string type, Component parent)
            {
                _builder = builder;
                _members = new List<Component>();
                _name = name;
                _type = type;
                _parent = parent;
            }
            #endregion

            #region public Component AddMember(string name, string type)
            public Component AddMember(string name, string type)
            {
                // The new component gets this one as its parent, which FullName and Root follow
                // back up.
                Component comp = new Component(_builder, name, type, this);
                _members.Add(comp);
                return comp;
            }
            #endregion

            #region public void GenerateNodeString()
            /// <summary>
            /// Pre-order: this component's Node is written before its members'. Each Node becomes a
            /// sibling under the single root element, so the nesting shows only in FullName.
            /// </summary>
            public void GenerateNodeString()
            {
                _builder.NewNode();

                //set the code string
                _builder.SetName(_name);
                _builder.SetType(_type);
                _builder.SetFullName(FullName);
                _builder.EndNode();


                //do the same recursive for all members
                foreach (Component cmp in _members)
                {
                    cmp.GenerateNodeString();
                }

            }
            #endregion

            #region private string FullName
            /// <summary>
            /// Joins the names along the parent chain with no separator. For example, root "Target"
            /// with member "x" gives "Targetx".
            /// </summary>
            private string FullName
            {
                get
                {
                    if (this._parent != null)
                        return this._parent.FullName + this._name;
                    else
                        return this._name;
                }
            }
            #endregion

            #region properties
            public int MemberCount
            {
                get { return _members.Count; }
            }

            /// <summary>
            /// Follows parent links up to the component that has none.
            /// </summary>
            public Component Root
            {
                get { return _parent != null ? _parent.Root : this; }
            }
            #endregion
        }
        #endregion

        #region public static ComponentListBuilder Instance ...
        private static ComponentListBuilder _instance;

        /// <summary>
        /// Created on first access and then shared by every caller.
        /// </summary>
        public static ComponentListBuilder Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ComponentListBuilder();
                }
                return _instance;
            }
        }
        #endregion

        #region private local fields
        /// <summary>
        /// Null outside a header; after StartMember it points at the most recently added member,
        /// not at the root.
        /// </summary>
        private Component _component;
        private StringBuilder _codestring;


        private XmlWriterSettings xmlWriterSettings;
        private XmlDocument xmlDoc;
        /// <summary>
        /// xmlNewElement is the element that SetName, SetType and SetFullName write to, that is,
        /// the one the last NewNode created.
        /// </summary>
        private XmlElement xmlRoot, xmlNewElement;

        #endregion

        #region private/protected/public members

        #region public void StartDocument()
        /// <summary>
        /// Replaces any earlier document, so nodes written before this call are lost.
        /// </summary>
        public void StartDocument()
        {
            xmlDoc = new XmlDocument();
            xmlRoot = xmlDoc.CreateElement("CompilationUnit");
            xmlDoc.AppendChild(xmlRoot);
        }
        #endregion
        #region public string EndDocument()
        /// <summary>
        /// Requires StartDocument to have run, because it serializes xmlDoc with indentation into a
        /// string.
        /// </summary>
        public string EndDocument()
        {

            StringBuilder sb = new StringBuilder();
            StringWriter stringWriter = new StringWriter(sb);


            xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Encoding = Encoding.Unicode;
            xmlWriterSettings.Indent = true;


            XmlWriter xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSettings);
            // WriteContentTo writes the document's children, that is, the CompilationUnit element
            // and its Nodes.
            xmlDoc.WriteContentTo(xmlWriter);

            xmlWriter.Flush();
            stringWriter.Flush();
            stringWriter.Close();

            // Return the XML File as String
            return sb.ToString();
        }
        #endregion

        #region public void NewNode()
        /// <summary>
        /// Appends an empty Node as the last child of the root and makes it the target of the
        /// following Set calls.
        /// </summary>
        public void NewNode()
        {
            xmlNewElement = xmlDoc.CreateElement("Node");
            xmlRoot.AppendChild(xmlNewElement);
        }
        #endregion
        #region public void SetName(string param)
        public void SetName(string param)
        {
            // SetAttribute overwrites any earlier Name on the same element.
            xmlNewElement.SetAttribute("Name", param);
        }
        #endregion
        #region public void SetType(string param)
        public void SetType(string param)
        {
            xmlNewElement.SetAttribute("Type", param);
        }
        #endregion
        #region public void SetFullName(string param)
        public void SetFullName(string param)
        {
            xmlNewElement.SetAttribute("FullName", param);
        }
        #endregion
        #region public void EndNode()
        /// <summary>
        /// Needs no work, because NewNode already attached the element to the tree.
        /// </summary>
        public void EndNode()
        {

        }
        #endregion

        #endregion

        #region public void GenerateCode()
        /// <summary>
        /// Does nothing when no component is current. Writing starts from the root of the current
        /// component's tree. Afterwards it clears the current component, so the
        /// next StartHeader begins a new tree.
        /// </summary>
        public void GenerateCode()
        {
            if (_component != null)
            {
                _codestring = new StringBuilder();
                StartDocument();
                // StartDocument runs first, so the XML holds only this tree and none of the Nodes
                // from an earlier run.
                _component.Root.GenerateNodeString();
                _component = null;
            }
        }
        #endregion

        #region public void StartHeader()
        /// <summary>
        /// Repeated calls keep an existing tree and do not start a new root.
        /// </summary>
        public void StartHeader()
        {
            if (_component == null)
            {
                _component = new Component(this, "Target", "", null);
            }
        }
        #endregion
        #region public void EndHeader()
        /// <summary>
        /// Drops the current component without writing it, so a later GenerateCode with nothing
        /// current does nothing.
        /// </summary>
        public void EndHeader()
        {
            _component = null;
        }
        #endregion
        #region public void StartMember(string name, string type)
        /// <summary>
        /// When the current component has no members yet, the new one links to it as parent and is
        /// added to its member list. Otherwise it is added as a member. Either way it becomes
        /// current, and EndMember does not move back up.
        /// </summary>
        public void StartMember(string name, string type)
        {
            if (_component != null && this._component.MemberCount == 0)
            {
                // Both branches add the member under the current component and move down to it.
                // Consecutive StartMember calls therefore nest each member under the previous one.
                _component = _component.AddMember(name, type);
            }
            else
            {
                Component comp = _component.AddMember(name, type);
                _component = comp;
            }
        }
        #endregion
        #region public void EndMember()
        /// <summary>
        /// Does nothing, so the current component stays on the last member added.
        /// </summary>
        public void EndMember()
        {
        }
        #endregion
    }
}
