using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>	Defines a dimension of an array item within a data source.</summary>
    [TypeGuid("{BC06ED39-6DE3-467D-ABD7-EB00DD6DF106}")]
	[StorageVersion("3.3.0.0")]
	public class ArrayDataSourceDimension : GenericObject2, IArrayDataSourceDimension
	{
        /// <summary>	Constructor for serializing only. </summary>
		public ArrayDataSourceDimension()
		{
		}

        /// <summary>	Constructor. </summary>
		public ArrayDataSourceDimension(int iLowerBound, int iUpperBound)
		{
			// Bounds are stored as given. Nothing checks that the lower bound is at most the upper
			// bound.
			_iLowerBound	= iLowerBound;
			_iUpperBound	= iUpperBound;
		}

		/// <summary>	Upper array bound. </summary>
		public int UpperBound
		{
			get
			{
				return _iUpperBound;
			}
		}

		/// <summary>	Lower array bound. </summary>
		public int LowerBound
		{
			get
			{
				return _iLowerBound;
			}
		}

		/// <summary>	Lower array bound. </summary>
		[DefaultSerialization("LowBound")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		[StorageVersion("3.3.0.0")]
		int _iLowerBound;

		/// <summary>	Upper array bound. </summary>
		[DefaultSerialization("UpBound")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		[StorageVersion("3.3.0.0")]
		int _iUpperBound;
	}

    /// <summary>	Defines an item within a data source for an array.</summary>
    [TypeGuid("{6903BEE6-51AC-4C2A-A7CC-5AC193218E44}")]
	[StorageVersion("3.3.0.0")]
	[DebuggerDisplay("ArrayDataSourceDimension: {Name}")]
	public class ArrayDataSourceItem : DataSourceItemBase, IArrayDataSourceItem
	{
		/// <summary>	Array of dimension descriptors. </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Dimensions")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		ArrayDataSourceDimension[] _dimensions = new ArrayDataSourceDimension[0];

		/// <summary>	Basetype of the array. </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("BaseType")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		string _stBaseType = string.Empty;

        /// <summary>	Default ctor. </summary>
        public ArrayDataSourceItem()
            : base()
        {
        }

        /// <summary>	Creates a new ArrayDataSourceItem instance to represent an array. </summary>
		public ArrayDataSourceItem(string stName, string stQualifiedName, string stBaseType, int[] lowerBounds, int[] upperBounds)
			: base(stName, stQualifiedName, Guid.Empty)
		{
			// All arguments must be non-null, and the two bound arrays must have equal length.
			// Index i of each array forms dimension i. Empty arrays are allowed and give zero
			// dimensions.
			if (lowerBounds == null)
			{
				throw new ArgumentNullException("lowerBounds");
			}
			
			if (upperBounds == null)
			{
				throw new ArgumentNullException("upperBounds");
			}

			if (lowerBounds.Length != upperBounds.Length)
			{
				throw new ArgumentException("inconsistent number of dimensions", "lowerBounds, upperBounds");
			}

			if (stName == null)
			{
				throw new ArgumentNullException("stName");
			}

			if (stQualifiedName == null)
			{
				throw new ArgumentNullException("stQualifiedName");
			}

			if (stBaseType == null)
			{
				throw new ArgumentNullException("stBaseType");
			}

			// Example: lowerBounds {0, 1} and upperBounds {9, 5} give the dimensions 0..9 and
			// 1..5.
			ArrayList alDims = new ArrayList(lowerBounds.Length);

			for (int i = 0; i < lowerBounds.Length; i++)
			{
				alDims.Add(new ArrayDataSourceDimension(lowerBounds[i], upperBounds[i]));
			}

			_dimensions = new ArrayDataSourceDimension[alDims.Count];
			alDims.CopyTo(_dimensions);
			_stBaseType = stBaseType;
		}

        /// <summary> ArrayDataSourceItem Ctor </summary>
		public ArrayDataSourceItem(Icon icon, string stName, string stQualifiedName, string stBaseType, int[] lowerBounds, int[] upperBounds)
			:this(stName, stQualifiedName, stBaseType, lowerBounds, upperBounds)
		{
			// The given icon is stored as is. A null icon has no fallback.
			_icon = icon;
		}

		#region IArrayDataSourceItem implementation
        /// <summary>	All the dimensions of this array. </summary>
        public IArrayDataSourceDimension[] Dimensions
		{
			get
			{
				// This returns the stored array itself, not a copy. The dimension objects expose
				// no setters.
				return _dimensions;
			}
		}

        /// <summary>	Type of the contents of the array. </summary>
		public string BaseType
		{
			get
			{
				return _stBaseType;
			}
		}
		#endregion
	
		#region DataSourceItemBase overrides
		/// <summary> Creates a new instance with the same values as this instance. </summary>
		/// <returns> Returns the new instance </returns>
		public override IDataSourceItem Duplicate()
		{
			// Each dimension is cloned so the duplicate's array shares no dimension objects with
			// the original.
			ArrayDataSourceItem	dup		= new ArrayDataSourceItem();
			dup._dimensions				= new ArrayDataSourceDimension[_dimensions.Length];

			for (int i = 0; i < _dimensions.Length; i++)
			{
				dup._dimensions[i] = (ArrayDataSourceDimension)_dimensions[i].Clone();
			}

			dup._stBaseType		= _stBaseType;
			DuplicateBase(dup);
			return dup;
		}

		/// <summary>	Gets the html documentation of the item. </summary>
		public override string HtmlDocumentation
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">");
				sb.Append("<HTML>");
				sb.Append("<BODY FONT=\"Tahoma\">");
				sb.Append(QualifiedName);
				sb.Append("</BODY>");
				sb.Append("</HTML>");
				return sb.ToString();
			}
		}

		/// <summary>	Returns an appropriate type specifier of the item if available. </summary>
		public override string Type
		{
			get
			{
				// Example: dimensions 0..9 and 1..5 with base type INT give "ARRAY [0..9, 1..5] OF
				// INT". With zero dimensions the result is "ARRAY [] OF INT".
				StringBuilder sb = new StringBuilder();
				sb.Append("ARRAY [");

				for (int i = 0; i < _dimensions.Length; i++)
				{
					sb.AppendFormat("{0}..{1}", 
						_dimensions[i].LowerBound, 
						_dimensions[i].UpperBound);

					// The separator goes only between dimensions, never after the last one.
					if (i < _dimensions.Length - 1)
					{
						sb.Append(", ");
					}
				}
				
				sb.AppendFormat("] OF {0}", _stBaseType);

				return sb.ToString();
			}
		}
		#endregion
	}
}
