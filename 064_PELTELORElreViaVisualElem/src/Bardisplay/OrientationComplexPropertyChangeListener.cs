/*
 * Reacts to a change of a bar display's orientation property by showing the settings for one
 * running direction and hiding those for the other. It reads the bar type node from the m_Bar
 * member and toggles the Visible attribute on the first node marked RunningDirectionHorizontal and
 * on the first node marked RunningDirectionVertical. It returns true only when the new value is an
 * int and m_Bar holds a type node, and it never changes currentValue. Replace does nothing.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PropertyView;

namespace PELTELOR.ElreVia.VisualElem.Bardisplay
{
    [TypeGuid("{7642D8F5-A03B-449b-B584-4B4713EF82B6}")]
    internal sealed class OrientationComplexPropertyChangeListener : IComplexPropertyChangeListener
    {
        public bool PropertyChanged(IVisualElemMemberProvider visualElemMemberProvider, Guid guidOwningObject, IPropertyViewNode propertyViewNode, ITypeNode typeNode, long lTypeNodeId, ITypeNodeTree typeNodeTree, ref object currentValue)
        {
            bool bHandled = false;
            if (currentValue is int)
            {
                int idx = (int)currentValue;
                // Example: 0 selects horizontal; 1 or any other integer selects vertical.
                bool bIsHorizontal = idx == 0;
                TypeNodeAttributes nodeAttribs = null;
                IVisualElemMember memb = visualElemMemberProvider.GetVisualElemMember("m_Bar", false, null);
                if (memb!=null && memb.Value != null && memb.Value is ITypeNode)
                {
                    ITypeNode node = (ITypeNode)memb.Value;

                    ITypeNode[] horizNodes = Utilities.FindTypeNodesByAttribute(node, "RunningDirectionHorizontal");
                    if (horizNodes != null
                        && horizNodes.Length > 0)
                    {
                        // Only the first node carrying each attribute is changed; removing Visible
                        // makes it shown again, and Visible=false hides it.
                        nodeAttribs = horizNodes[0].Attributes as TypeNodeAttributes;
                        if (bIsHorizontal)
                        {
                            nodeAttribs.RemoveAttribute("Visible");
                        }
                        else
                        {
                            nodeAttribs.AddAttribute("Visible", "false");
                        }
                    }

                    ITypeNode[] vertNodes = Utilities.FindTypeNodesByAttribute(node, "RunningDirectionVertical");
                    if (vertNodes != null
                        && vertNodes.Length > 0)
                    {
                        nodeAttribs = vertNodes[0].Attributes as TypeNodeAttributes;
                        if (bIsHorizontal)
                        {
                            nodeAttribs.AddAttribute("Visible", "false");
                        }
                        else
                        {
                            nodeAttribs.RemoveAttribute("Visible");
                        }
                    }
                    // Reported as handled whenever the bar node exists, even if neither direction
                    // attribute was found.
                    bHandled = true;
                }
            }
            return bHandled;
        }

        /// <summary>
        /// Text replacement has no effect on this property.
        /// </summary>
        public void Replace(int nPositionOffset, int nLength, string stReplacement, IVisualElemMemberProvider visualElemMemberProvider, Guid guidOwningObject, ITypeNode typeNode, long lTypeNodeId, ITypeNodeTree typeNodeTree)
        {

        }
    }
}
