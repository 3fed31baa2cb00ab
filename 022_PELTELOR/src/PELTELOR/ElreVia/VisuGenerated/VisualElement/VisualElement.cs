using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisuGenerated.VisualElement
{
	/// <summary>
	/// Localrepresenation of IVisualElem with some extensions.
	/// 
	/// Is required in order to decouple the generation of the IEC backend from a certain IVisualElem
	/// implementation (as the one from CodeBackend).
	/// Allowes to modify, extend, ... all IEC-related data without changing the visualization object.
	/// </summary>	
	internal class VisualElement: IVisualisationElement
	{
		#region variables
		
		IVisualElementIEC	_visualElementIEC;
		IVisualElem		_visualElem;
		IInputConfiguration _inputConfiguration;
		ITypeNodeTree _descriptionTree;
		int _iTopLevelPositionOrID;

		#endregion //variables

		#region constructors
		
		internal VisualElement(
			IVisualElem	visualElem)
		{
			_visualElem = visualElem;
		}

		VisualElement()
		{
		}

		#endregion //constructors

		#region interface IVisualElement

		/// <summary>
		/// The copy shares the same IVisualElem and IEC element and keeps the top-level position.
		/// The input configuration and description tree caches are not copied, so the copy builds
		/// them again on first access.
		/// </summary>
		internal VisualElement CreateCopy()
		{
			VisualElement veCopy = new VisualElement();
			veCopy._visualElem		= _visualElem;
			veCopy._visualElementIEC = _visualElementIEC;
			veCopy._iTopLevelPositionOrID = _iTopLevelPositionOrID;
			return veCopy;
		}

		public IVisualElementIEC VisualElementIEC
		{
			get
			{
				return _visualElementIEC;
			}
			set
			{
				_visualElementIEC = value;
			}
		}
		public IVisualElem VisualElem
		{
			get
			{
				return _visualElem;
			}
		}
		public int TopLevelPosition
		{
			get
			{
				return _iTopLevelPositionOrID;
			}
			set
			{
				_iTopLevelPositionOrID = value;
			}
		}

		public IInputConfiguration InputConfiguration
		{
			get
			{
				// cache modified input configuration object
				if (_inputConfiguration == null)
				{
					// An IVisualElem4 builds its configuration from the description tree, so that
					// tree is loaded first. A null result is worked out again on every access.
					IVisualElem4 visualElem4 = _visualElem as IVisualElem4;
					if (visualElem4 != null)
					{
						_inputConfiguration = visualElem4.GetInputConfiguration(DescriptionTree);
					}
					else
					{
						_inputConfiguration = _visualElem.InputConfiguration;
					}
				}
				return _inputConfiguration;
			}
		}

		internal ITypeNodeTree DescriptionTree
		{
			get
			{
				// Kept after the first read. A null tree is read again each time.
				if (_descriptionTree == null)
				{
					_descriptionTree = _visualElem.DescriptionTree;
				}
				return _descriptionTree;
			}
		}
		#endregion //interface IVisualElement
	}
}
