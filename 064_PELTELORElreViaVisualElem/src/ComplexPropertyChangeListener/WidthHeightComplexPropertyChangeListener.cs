/*
 * Keeps an element's orientation in line with its width and height. After an edit, the width and
 * height are read, with the incoming value used for whichever one is being edited. Every
 * ElementOrientation node is then set to "VERTICAL" when height exceeds width, and to "HORIZONTAL"
 * otherwise. PropertyChanged finds the width and height nodes through attributes,
 * GetVisualElemMemberValue reads their integers, and AdjustOrientationMember writes the result;
 * that last method is also callable from elsewhere in the assembly.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualElem;


namespace PELTELOR.ElreVia.VisualElem.ComplexPropertyChangeListener
{
  /// <summary>
  /// Listener sets the value "HORIZONTAL" or "VERTICAL" automatically for the ElementOrientation member on the Width and Height property
  /// </summary>
	[TypeGuid("{AEF0ADFC-5918-4a69-9DED-D5857F5CF29C}")]
  internal sealed class WidthHeightComplexPropertyChangeListener : IComplexPropertyChangeListener
  {
    /// <summary>
    /// Listeners and property list items.
    /// </summary>
    /// <param name="visualElemMemberProvider"></param>
    /// <param name="guidOwningObject"></param>
    /// <param name="propertyViewNode"></param>
    /// <param name="typeNode"></param>
    /// <param name="lTypeNodeId"></param>
    /// <param name="typeNodeTree"></param>
    /// <param name="currentValue"></param>
    /// <returns></returns>
    public bool PropertyChanged(IVisualElemMemberProvider visualElemMemberProvider, Guid guidOwningObject, IPropertyViewNode propertyViewNode,
      ITypeNode typeNode, long lTypeNodeId, ITypeNodeTree typeNodeTree, ref object currentValue)
    {
      bool bRefresh = false;

      string stMemberWidth = null, stMemberHeight = null;
      // Width and height are taken only from a single StaticElementPosition node, and only when
      // each of their attributes matches exactly one node. Otherwise no adjustment is made and
      // false is returned.
      ITypeNode[] foundNodes = Utilities.FindTypeNodesByAttribute(typeNodeTree, "StaticElementPosition");
      if (null != foundNodes && 1 == foundNodes.Length)
      {
        ITypeNode [] foundNodes2 = Utilities.FindTypeNodesByAttribute(foundNodes[0], "StaticElementWidth");
        if (null != foundNodes2 && 1 == foundNodes2.Length)
        {
          stMemberWidth = foundNodes2[0].CompletePath;
        }
        foundNodes2 = Utilities.FindTypeNodesByAttribute(foundNodes[0], "StaticElementHeight");
        if (null != foundNodes2 && 1 == foundNodes2.Length)
        {
          stMemberHeight = foundNodes2[0].CompletePath;
        }
      }
      if (!string.IsNullOrEmpty(stMemberWidth) && !string.IsNullOrEmpty(stMemberHeight))
      {
        int iWidth = GetVisualElemMemberValue(visualElemMemberProvider, stMemberWidth, typeNode, currentValue);
        int iHeight = GetVisualElemMemberValue(visualElemMemberProvider, stMemberHeight, typeNode, currentValue);

        // The orientation is written only through GenericVisualElem; for any other provider it
        // stays untouched and false is returned.
        if (visualElemMemberProvider is GenericVisualElem)
        {
          GenericVisualElem genericVisualElem = (GenericVisualElem)visualElemMemberProvider;
          bRefresh = AdjustOrientationMember(genericVisualElem, iWidth, iHeight);
        }
      }
      return bRefresh;
    }

    /// <summary>
    /// Not implemented
    /// </summary>
    /// <param name="nPositionOffset"></param>
    /// <param name="nLength"></param>
    /// <param name="stReplacement"></param>
    /// <param name="visualElemMemberProvider"></param>
    /// <param name="guidOwningObject"></param>
    /// <param name="typeNode"></param>
    /// <param name="lTypeNodeId"></param>
    /// <param name="typeNodeTree"></param>
    public void Replace(int nPositionOffset, int nLength, string stReplacement, IVisualElemMemberProvider visualElemMemberProvider, Guid guidOwningObject, ITypeNode typeNode, long lTypeNodeId, ITypeNodeTree typeNodeTree)
    {
      // deliberately left blank
    }

    private int GetVisualElemMemberValue(IVisualElemMemberProvider visualElemMemberProvider, string stPath, ITypeNode typeNode, object currentValue)
    {
      int value = 0;
      object objValue = null;

      // For the node being edited, the incoming value is used, because its stored member may still
      // hold the previous value.
      if (stPath.Equals(typeNode.CompletePath))
      {
        objValue = currentValue;
      }
      else
      {
        IVisualElemMember visualElemMember = visualElemMemberProvider.GetVisualElemMember(stPath, true, currentValue);
        if (null != visualElemMember && null != visualElemMember.Value)
        {
          objValue = visualElemMember.Value;
        }
      }

      // Only Int16 and Int32 values are read; any other type or a missing value counts as 0, so a
      // missing height never exceeds the width.
      if (null != objValue)
      {
        if (objValue is System.Int16)
        {
          value = (Int16)objValue;
        }
        else if (objValue is System.Int32)
        {
          value = (Int32)objValue;
        }
      }

      return value;
    }

		internal static bool AdjustOrientationMember(GenericVisualElem genericVisualElem, int iWidth, int iHeight)
		{
			// change the orientation member value
			bool refresh = false;
			if (null != genericVisualElem)
			{
				string stOrientation = "HORIZONTAL";
				// Ties go to horizontal: width 100 and height 40 give "HORIZONTAL", width 40 and
				// height 100 give "VERTICAL", and 50 by 50 gives "HORIZONTAL".
				if (iHeight > iWidth)
				{
					stOrientation = "VERTICAL";
				}

				ITypeNode[] nodes = null, orientationNodes = null;
				if (null != genericVisualElem.DescriptionTree)
				{
					nodes = genericVisualElem.DescriptionTree.TypeNodes;
				}

				IVisualElemMember orientationValue = null;
				if (null != nodes && nodes.Length > 0)
				{
					for (int i = 0; i < nodes.Length; i++)
					{
						// Every top-level node is searched, so all ElementOrientation nodes in the
						// element are set, not just the first one found.
						orientationNodes = Utilities.FindTypeNodesByAttribute(nodes[i], "ElementOrientation");
						if (null != orientationNodes && orientationNodes.Length > 0)
						{
							for (int j = 0; j < orientationNodes.Length; j++)
							{
								if (orientationNodes[j] is IBasicTypeNode)
								{
									((IBasicTypeNode)orientationNodes[j]).Value = stOrientation;
									// Both the type node and the stored member receive the value,
									// so the description tree and the member agree.
									orientationValue = genericVisualElem.GetVisualElemMember(orientationNodes[j].CompletePath, true, stOrientation);
									if (null != orientationValue)
									{
										orientationValue.Value = stOrientation;
									}
									// Set once any basic orientation node has been written,
									// telling the caller a refresh is needed.
									refresh = true;
								}
							}
						}
					}
				}
			}
			return refresh;
		}
  }
}
