#define DEBUG
using System;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// This class represents the command to set the font.
	/// Nearly all visu draw commands are dependant on the current font state.
	/// It must be called before any font state dependant drawing command will be called.
	/// See the documentation to the commandtype with the same name for TAG representation.
	/// </summary>
	/// <seealso cref="PELTELOR.ElreVia.Online.VisualPaintTypes3+CommandTypes+FontSelect"/>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{C358B13D-FB23-4DF7-8BAF-BCECF5F6F343}")]
	public class SetFontCommand : CommandBase
	{
		#region Attributes
		/// <summary>
		/// The SolidBrush for the font color.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.ShallowCopy)]
		SolidBrush m_FontBrush;

		/// <summary>
		/// The logical font. This logical font can be a normal font or a font in vectorized format.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.ShallowCopy)]
		Font m_Font;

		/// <summary>
		/// Perhaps the font name wich must be transformed before font is set
		/// </summary>
		[DefaultSerialization("SetFontCommandFontName")]
		[DefaultDuplication(DuplicationMethod.ShallowCopy)]
		[StorageVersion("3.4.0.0")]
		string m_stFontName;
		#endregion

		#region Constructors
		public SetFontCommand()
		{
		}

		public SetFontCommand(ReadHelper rh)
		{
            // The stream order is color DWord, flags DWord, size word, name length word, then the
            // name bytes in the system ANSI code page (Encoding.Default).
            uint fontColor = rh.ReadDWord();
            uint fontFlags = rh.ReadDWord();

            ushort size = rh.ReadWord();
            ushort len = rh.ReadWord();
            string fontName = rh.ReadString(len, Encoding.Default); 
            // Text color always gets a top byte of 0xff, because fonts have no hollow case.
            fontColor |= 0xff000000;

            this.m_stFontName = fontName;
            this.m_FontBrush = new SolidBrush(ReadHelper.FromDWord(fontColor));

            // Size is taken as pixels. The raw name is kept separately so it can be mapped to a
            // Windows font when the command executes.
            this.m_Font = new Font(fontName, size, FontCommandHelper.GetFontFlags(fontFlags), GraphicsUnit.Pixel);
		}
		#endregion
		
		public override void Execute (Graphics g, IVisualEditorRenderer rend)
		{
			// The font is rebuilt for the current renderer on every Execute, while the brush
			// instance is handed over as stored.
			rend.VisuState.FontState = this.TransformedFont(rend);
			rend.VisuState.FontBrush = this.m_FontBrush;      // set font attributes in visustate
		}
		
		#region Serialization
		/// <summary>
		/// Property reference that gets or sets the logical font, with all further text output is rendered.
		/// May not be null, must be set before all text output commands.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("SetFontCommandFont")]
		protected SerializableFont Font
		{
			get
			{
				return new SerializableFont(this.m_Font);
			}
			set
			{
				this.m_Font = value.LoadedFont;
			}
		}

		/// <summary>
		/// Property reference that gets or sets the brush for all further font draw actions.
		/// As long as the brush isn't set, all text is drawn in black.
		/// The brush handle will be freed by this class itself on deletition.
		/// </summary>
		[DefaultSerialization("SetFontCommandBrush")]
		[StorageVersion("3.3.0.0")]
		protected SerializableBrush FontBrush
		{
			get
			{
				return new SerializableBrush(this.m_FontBrush);
			}
			set
			{
				Debug.Assert(value.LoadedBrush is SolidBrush);
				this.m_FontBrush = (SolidBrush)value.LoadedBrush;
			}
		}
		#endregion

		public override string ToString()
		{
			return String.Format("SetFontCommand:\r\n\tFontName: {0}, FontColor: {1}, FontHeight: {2}, FontStyle: {3}", m_stFontName, m_FontBrush.Color, m_Font.Height, m_Font.Style);
		}

		#region Font Transformation
		private Font TransformedFont(IVisualEditorRenderer renderer)
		{
			string fontName = m_Font.Name;
			bool bFontMapped = false;

			// Name mapping needs an IVisuState2 and a stored name. When m_stFontName is null or
			// empty, m_Font.Name is used as it is.
			if((renderer.VisuState is IVisuState2) && !String.IsNullOrEmpty(m_stFontName))
			{
				IVisuState2 state2 = (IVisuState2)renderer.VisuState;
				fontName = m_stFontName;
				bFontMapped = state2.FindWindowsMatchingFont(ref fontName);
			}

			if(renderer is ITransformingRenderer)
			{
				ITransformingRenderer transRend = (ITransformingRenderer)renderer;
				// The size is rounded to the nearest integer before transforming and kept at 1 or
				// more. For example, 12.4 gives 12, 12.5 gives 13, and a transformed 0 becomes 1.
				float fNewSize = (float)Math.Max(transRend.TransformInt((int)(m_Font.Size + 0.5)), 1);
				return new Font(fontName, fNewSize, m_Font.Style, m_Font.Unit);
			}
			else if(bFontMapped)
			{
				return new Font(fontName, m_Font.Size, m_Font.Style, m_Font.Unit);
			}
			else
			{
				// Without transformation or mapping, the stored Font instance itself is returned.
				return m_Font;
			}
		}
        #endregion

		
	}
} // namespace
