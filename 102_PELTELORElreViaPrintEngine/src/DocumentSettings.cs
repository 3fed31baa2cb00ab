#region Using directives
//-----------------------------------------------------------------------------
// using directives
//-----------------------------------------------------------------------------
using System;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Utilities;
#endregion Using directives

namespace PELTELOR.ElreVia.PrintEngine
{
	/// <summary>
	/// Persisted document layout settings: fonts per heading level, the TOC font, TOC depth and the
	/// one-page-per-object flag. Fonts are stored through the private SerializableFont properties
	/// below.
	/// </summary>
	[TypeGuid("{90DBFB21-63AA-4977-92E0-2A3940686914}")]
	[StorageVersion("3.3.0.0")]
	public class DocumentSettings : GenericObject2
	{
		#region Data members
		/// <summary>
		/// Indexed by heading level. The constructor seeds three fonts, and RemoveHeadingLevel
		/// keeps at least one.
		/// </summary>
		private LList<Font>		_headings = new LList<Font>();
		private Font _tocFont = new Font(FontFamily.GenericSansSerif, 10);

		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Keep)]
		[DefaultSerialization("OnePagePerObject")]
		public bool OnePagePerObject;

		/// <summary>
		/// Default depth is 3. The TocLevels setter rejects values below 1.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Keep)]
		[DefaultSerialization("TocLevels")]
		private int _nTocLevels = 3;
		#endregion

		#region Constructor
		public DocumentSettings()
		{
			// set up defaults
			_headings.Add(new Font(FontFamily.GenericSansSerif, 16, FontStyle.Bold));
			_headings.Add(new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold | FontStyle.Italic));			
			_headings.Add(new Font(FontFamily.GenericSansSerif, 13, FontStyle.Bold));
		}
		#endregion

		#region Properties

		public int HeadingCount
		{
			get 
			{
				return _headings.Count;
			}
		}

		public void AddHeadingLevel()
		{
			System.Diagnostics.Debug.Assert(_headings.Count > 0);
			// A new level starts as a clone of the deepest existing heading font.
			_headings.Add((Font)_headings[_headings.Count-1].Clone());
		}

		public void RemoveHeadingLevel()
		{
			if (_headings.Count < 2)
			{
				throw new System.InvalidOperationException("At least one heading level must remain.");
			}
			_headings.RemoveAt(_headings.Count-1);
		}

		public Font GetHeadingFont(int nLevel)
		{
			if (nLevel < 0)
			{
				throw new ArgumentOutOfRangeException("nLevel");
			}
			// Levels past the last entry reuse the deepest font. With 3 fonts, level 5 maps to
			// index 2.
			nLevel = Math.Min(nLevel, _headings.Count-1);
			return _headings[nLevel];
		}

		public void SetHeadingFont(int nLevel, Font font)
		{
			if (font == null)
			{
				throw new ArgumentNullException("font");
			}

			// No range check is made here, so an out-of-range level fails in the list indexer.
			_headings[nLevel] = font;
		}

		public Font TocFont
		{
			get { return _tocFont; }
			set 
			{ 
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				_tocFont = value; 
			}
		}

		public int TocLevels
		{
			get { return _nTocLevels; }
			set 
			{ 
				if (value < 1)
				{
					throw new ArgumentOutOfRangeException();
				}
				_nTocLevels = value; 
			}
		}
		#endregion

		#region Serializable Representations

		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[DefaultSerialization("Headings")]
		private SerializableFont[] _Headings
		{
			get 
			{
				SerializableFont[] arr = new SerializableFont[_headings.Count];
				for (int i=0; i < arr.Length; i++)
				{
					arr[i] = new SerializableFont(_headings[i]);
				}
				return arr;
			}

			set
			{
				// A null or empty stored array keeps the current fonts, so loading never leaves
				// the list empty.
				if (value != null && value.Length > 0)
				{
					_headings.Clear();
					foreach (SerializableFont font in value)
					{
						_headings.Add(font.Font);
					}
				}
			}
		}

		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[DefaultSerialization("TocFont")]
		private SerializableFont _TocFont
		{
			// Builds a fresh wrapper on every read.
			get { return new SerializableFont(_tocFont); }
			set
			{
				if (value != null)
				{
					// A null stored value keeps the existing TOC font.
					_tocFont = value.Font;
				}
			}
		}
		#endregion
	}
}
