using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisuGenerated;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions
{
	/// <summary>
	/// Visualisation element representing a cell element in a VisuTable.
	/// </summary>
	internal sealed class TableCellVisualElement : IVisualisationElement
	{
		/// <summary>
		/// IEC representation
		/// </summary>
		private IVisualElementIEC _visualElementIEC;

		/// <summary>
		/// Visual element
		/// </summary>
		private IVisualElem _visualElem;

		/// <summary>
		/// Row index
		/// </summary>
		private int _iRowIndex;

		/// <summary>
		/// Top-level position
		/// </summary>
		private int _iTopLevelPosition;

		/// <summary>
		/// Input configuration
		/// </summary>
		private IInputConfiguration _inputConfiguration;

		/// <summary>
		/// Read from the visual element on first access and kept after that.
		/// </summary>
		private ITypeNodeTree _descriptionTree;

		/// <summary>
		/// Initializes a new instance of the <see cref="TableCellVisualElement"/> class.
		/// </summary>
		/// <param name="visualElem">Visual element</param>
		/// <param name="visualElementIEC">IEC visual element</param>
		/// <param name="iTopLevelPosition">top-level position</param>
		internal TableCellVisualElement(IVisualElem visualElem, IVisualElementIEC visualElementIEC, int iTopLevelPosition)
		{
			_visualElem = visualElem;
			_visualElementIEC = visualElementIEC;
			_iTopLevelPosition = iTopLevelPosition;
		}

		/// <summary>
		/// Row index
		/// </summary>
		/// <value>Row index</value>
		internal int RowIndex
		{
			// Changing the row index does not reset the cached input configuration.
			get { return _iRowIndex; }
			set { _iRowIndex = value; }
		}

		/// <summary>
		/// IEC representation of <see cref="VisualElem"/>
		/// </summary>
		/// <value>IEC representation</value>
		public IVisualElementIEC VisualElementIEC
		{
			get { return _visualElementIEC; }
		}

		/// <summary>
		/// Wrapped visual element.
		/// </summary>
		/// <value>Visual element</value>
		public IVisualElem VisualElem
		{
			get { return _visualElem; }
		}

		/// <summary>
		/// Top-level Position
		/// </summary>
		/// <value>Top-level position</value>
		public int TopLevelPosition
		{
			get { return _iTopLevelPosition; }
		}

		/// <summary>
		/// Input configuration.
		/// </summary>
		/// <value>Input configuration</value>
		public IInputConfiguration InputConfiguration
		{
			get
			{
				// Built once and cached; a null result is queried again on the next read.
				if (_inputConfiguration == null)
				{
					// IVisualElem4 elements build the configuration from the description tree;
					// other elements fall back to their own InputConfiguration property.
					IVisualElem4 visualElem4 = _visualElem as IVisualElem4;

					if (visualElem4 == null)
					{
						_inputConfiguration = _visualElem.InputConfiguration;
					}
					else
					{
						_inputConfiguration = visualElem4.GetInputConfiguration(DescriptionTree);
					}
				}
				return _inputConfiguration;
			}
		}

		internal ITypeNodeTree DescriptionTree
		{
			get
			{
				// A null value is read again on the next access.
				if (_descriptionTree == null)
				{
					_descriptionTree = _visualElem.DescriptionTree;
				}
				return _descriptionTree;
			}
		}
	}
}
