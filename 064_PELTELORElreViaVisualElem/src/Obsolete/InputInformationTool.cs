using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElem.Obsolete
{
    /// <summary>
    /// This tool is to help find out if a VisuElem has configurable inputs. 
    /// In such a case, an "Event"-tab can be added in the PropertyView where
    /// it can be defined to which visualization input a certain event
    /// shall be mapped.
    /// Every project must have one instance of this tool. The result of 
    /// 'HasConfigurableInputs(IVisualElem elem)' for each visu elem will
    /// be stored in this class, so that there will be no need to calculate 
    /// so often presented information.
    /// </summary>
    internal class InputInformationTool
    {
        /// <summary>
        /// Variable holding the singleton instance of this class
        /// </summary>
        private static InputInformationTool s_Instance;
        /// <summary>
        /// Table containing information about which VisuElems have Configurable 
        /// Inputs and which don't.
        /// </summary>
        private CaseInsensitiveHashtable m_HasInputInfo = new CaseInsensitiveHashtable();

        /// <summary>
        /// Only allowed constructor for this class
        /// </summary>
        private InputInformationTool()
        {
            // Rejects a second instance; only the Singleton getter constructs one.
            if (s_Instance != null)
            {
                throw new System.InvalidOperationException("Only one instance of the PELTELOR.VisualElem.InputInformationTool allowed");
            }
            // The subscription ties this instance to the current primary project.
            SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(this.OnPrimaryProjectSwitched);
        }

        /// <summary>
        /// Gets singleton instance of this class
        /// </summary>
        public static InputInformationTool Singleton
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new InputInformationTool();
                }
                return s_Instance;
            }
        }

        /// <summary>
        /// Returns whether an VisuElem has Configurable Inputs or not.
        /// This function will store information returned, so that quicker 
        /// answeres can be given
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        public bool HasConfigurableInputs(IVisualElem elem)
        {
            // Cached per type name, case-insensitively, so all elements of one type share one
            // answer. Entries stay until Reset or a project switch.
            if (!m_HasInputInfo.ContainsKey(elem.TypeName))
            {
                m_HasInputInfo[elem.TypeName] = this.DoesHaveConfigurableInput(elem);
            }
            return (bool)m_HasInputInfo[elem.TypeName];
        }

        /// <summary>
        /// Resets already stored information, e.g. when device is downloaded 
        /// and the generated code might have changed meanwhile.
        /// </summary>
        public void Reset()
        {
            m_HasInputInfo.Clear();
        }

        /// <summary>
        /// On a switch, this instance unsubscribes and drops the singleton, so the next access
        /// builds a fresh instance with an empty cache. Removing with a new delegate works because
        /// delegates compare by target and method.
        /// </summary>
        private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
        {
            SystemInstances.Engine.Projects.PrimaryProjectSwitched -= new PrimaryProjectSwitchedEventHandler(this.OnPrimaryProjectSwitched);
            s_Instance = null;
        }

        /// <summary>
        /// True as soon as any type node carries an "Input" attribute.
        /// </summary>
        private bool DoesHaveConfigurableInput(IVisualElem elem)
        {
            var tree = elem.DescriptionTree;
            ITypeNode[] nodes = tree.TypeNodes;
            foreach (ITypeNode node in nodes)
            {
                if (node.Attributes.HasAttribute("Input"))
                {
                    return true;
                }
            }
            return false;
        }

    }
}
