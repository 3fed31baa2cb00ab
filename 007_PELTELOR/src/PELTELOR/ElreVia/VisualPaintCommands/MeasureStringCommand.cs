/*
 * Collects text measurements for a renderer in two steps. StartMeasureStringCommand makes sure the
 * renderer's Data holds a VisuStateData and gives it a new, empty MeasureStringData list. Each
 * MeasureStringCommand executed afterwards measures its text with the renderer's current font and
 * appends the size to that list, so the results sit in the order the measure commands run. Both
 * classes are built from a ReadHelper that is already positioned past the command tag.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.Core.Objects;

using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    [Core.Components.TypeGuid("{8E203021-F555-4702-8750-51260849E5BA}")]
    [Core.Objects.StorageVersion("3.5.0.0")]
    public class StartMeasureStringCommand : CommandBase
    {
        private uint m_dwFlags;
        private uint m_dwCount;

        public StartMeasureStringCommand()
        {
        }

        /// <summary>
        /// Reads the flags and then the count as DWords, and ReadHelper aligns each one to a
        /// four-byte boundary first.
        /// </summary>
        public StartMeasureStringCommand(ReadHelper rh)
        {
			m_dwFlags = rh.ReadDWord();
			m_dwCount = rh.ReadDWord();
        }
        #region Executeable
		[Core.Objects.StorageVersion("3.5.0.0")]
		[Core.Objects.DefaultSerialization("StartMeasureStringCommandFlags")]
		[Core.Objects.DefaultDuplication(Core.Objects.DuplicationMethod._Copy)]
		protected uint Flags
		{
			get
			{
				return m_dwFlags;
			}
			set
			{
				m_dwFlags = value;
			}
		}

		[Core.Objects.StorageVersion("3.5.0.0")]
		[Core.Objects.DefaultSerialization("StartMeasureStringCommandCount")]
		[Core.Objects.DefaultDuplication(Core.Objects.DuplicationMethod._Copy)]
		protected uint Count
		{
			get
			{
				return m_dwCount;
			}
			set
			{
				m_dwCount = value;
			}
		}

        public override void Execute(System.Drawing.Graphics g, PELTELOR.ElreVia.VisualEditor.IVisualEditorRenderer rend)
        {
			VisuStateData vsd = null;
			// Any Data that is not a VisuStateData is replaced outright, so unlike
			// VisuStateData.FromExisting its Tag and RenderLocation are not carried over.
			if (rend.Data != null && rend.Data is VisuStateData)
			{
				vsd = rend.Data as VisuStateData;
			}
			else
			{
				vsd = new VisuStateData();
				rend.Data = vsd;
			}

			// Create a new empty list to store the results of MeasureString
			vsd.MeasureStringData = new List<Size>();
        }
        #endregion
		#region Object override
		/// <summary>
        /// <see cref="Object.ToString" />
        /// </summary>
        public override string ToString()
        {
            return string.Format("StartMeasureStringCommand:\n\tFlags: {0}, Count: {1}", m_dwFlags, m_dwCount);
        }
		#endregion
    }

    [Core.Components.TypeGuid("{1CB9B12F-15DB-4EA2-AED8-1FB677D0775F}")]
    [Core.Objects.StorageVersion("3.5.0.0")]
    public class MeasureStringCommand : CommandBase
    {
        private string m_stText;

        public MeasureStringCommand()
        {
        }

        /// <summary>
        /// The length word counts characters, and for wide strings it is doubled into a byte count,
        /// so a length of 5 reads 10 bytes. Wide text is decoded as little-endian Unicode for Intel
        /// byte order and big-endian otherwise, and narrow text uses the system default code page.
        /// </summary>
        public MeasureStringCommand(ReadHelper rh, bool bWstring)
        {
			ushort usTextLen;
			usTextLen = rh.ReadWord();
			if (bWstring)
			{
				usTextLen *= 2;
			}
			System.Text.Encoding enc = (bWstring) ? rh.IntelByteOrder ? System.Text.Encoding.Unicode : System.Text.Encoding.BigEndianUnicode : System.Text.Encoding.Default;
			m_stText = rh.ReadString(usTextLen, enc);
        }

        #region Executeable
		[Core.Objects.StorageVersion("3.5.0.0")]
		[Core.Objects.DefaultDuplication(Core.Objects.DuplicationMethod._Copy)]
		[Core.Objects.DefaultSerialization("MeasureStringCommandText")]
		protected string Text
		{
			get
			{
				return m_stText;
			}
			set
			{
				m_stText = value;
			}
		}

        /// <summary>
        /// A StartMeasureStringCommand must have run earlier on the same renderer. Otherwise vsd or
        /// its list is null, the assertions fire in debug builds, and the access below throws.
        /// </summary>
        public override void Execute(System.Drawing.Graphics g, PELTELOR.ElreVia.VisualEditor.IVisualEditorRenderer rend)
        {
			// Get the location where we should store our result
			Debug.Assert(rend.Data != null && rend.Data is VisuStateData);
			VisuStateData vsd = rend.Data as VisuStateData;
			Debug.Assert(vsd.MeasureStringData != null);

			// flags you should always use for MeasureString
			TextFormatFlags dwFlags = TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.PreserveGraphicsTranslateTransform | TextFormatFlags.NoPadding;

			// A minimum size for MeasureString
			System.Drawing.Size psGuess = new System.Drawing.Size(10, 20);

			// Measure the string
			System.Drawing.Size psResult = TextRenderer.MeasureText(g, m_stText, rend.VisuState.FontState, psGuess, dwFlags);

			// Store it in our data array
			vsd.MeasureStringData.Add(psResult);
        }
        #endregion
        #region Object override
        /// <summary>
        /// <see cref="Object.ToString" />
        /// </summary>
        public override string ToString()
        {
            return string.Format("MeasureStringCommand:\n\tText: {0}", m_stText);
        }
        #endregion
    }
}
