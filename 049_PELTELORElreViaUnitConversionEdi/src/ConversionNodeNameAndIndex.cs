using System;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTable;

namespace PELTELOR.ElreVia.UnitConversionEditor
{
    /// <summary> Class ConversionNodeNameAndIndex <br></br>
    ///  Class that represents the name and index of a ConversionNode.
    ///  This class may be used as local variable to check the identity
    ///  of a ConversionNode. (For pasting from clipboard)
	/// </summary>
    public class ConversionNodeNameAndIndex
	{
		/// <summary> Creates a new instance of ConversionNodeNameAndIndex.
		/// </summary>
        public ConversionNodeNameAndIndex(ConversionTableNode node)
		{
			// A null node is rejected before any of its members are read.
			if(node == null)
			{
				throw new ArgumentNullException("node");
			}
			// Name and index are copied once here. Later changes to the node do not update this
			// snapshot.
			_stName = node.Conversion.ConversionName;
			_iIndex = node.GetIndex( node );
		}

        #region Properties

		public string Name
		{
			get {return _stName;}
		}
		public int Index
		{
			get {return _iIndex;}
		}

        #endregion

        #region Private Data

        private string _stName;
        private int _iIndex;

        #endregion
    }
}
