/*
 * Writes a style data model as an indented, tab-indented XML document. Writing to a path creates
 * or overwrites the file and goes through the same Save(Stream) path. Under the root, General
 * holds one Language block per language and then the name, company and version. StyleDefinition
 * then holds fonts, colors, images and additional styles in that order. Each category picks model
 * entries by type, and a shared helper writes a comment, the name and optional attributes, leaving
 * the content to a per-type delegate.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.VisualStyles; 
using System.Xml;
using System.Drawing;

#pragma warning disable 1591

namespace PELTELOR.ElreVia.VisualStyles.Editor {

	#region Serializer

	public class StyleSerializer {

		// === Fields
		#region ---------------------------  Fields 

		private StyleDataModel _model;
		/// <summary>
		/// Optional; when null the writer settings keep their default encoding, UTF-8.
		/// </summary>
		private Encoding _encoding;

		#endregion Fields

		// === Initialization
		#region --------------------------  Initialization

		public StyleSerializer(StyleDataModel model, Encoding encoding) {
			if (model == null) {
				throw new ArgumentNullException("model");
			}
			_model = model;
			_encoding = encoding;
		}

		public StyleSerializer(StyleDataModel model) : this(model, null) {
		}

		#endregion Initialization

		// === Save
		#region ----------------------------  Save

		public void Save(string stPath) {
			// FileMode.Create replaces an existing file; the stream is disposed once the write
			// finishes.
			using (System.IO.FileStream fs = new System.IO.FileStream(stPath, FileMode.Create, FileAccess.Write)) {
				this.Save(fs);
			}
		}

		public void Save(Stream stream) {
			if (stream == null) {
				throw new System.ArgumentNullException("stream");
			}
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "\t";
			if (_encoding != null) {
				settings.Encoding = _encoding;
			}
			// XmlWriterSettings leaves CloseOutput false, so Close below flushes the writer but
			// leaves the caller's stream open.
			XmlWriter writer = XmlWriter.Create(stream, settings);

			writer.WriteStartDocument();
			writer.WriteStartElement("VisualizationStyle");
			{
				// General
				WriteGeneralInformation(writer);
				// StyleDefinition
				WriteStyleDefinition(writer);
			}
			writer.WriteEndElement();
			writer.WriteEndDocument();

			writer.Close();
		}

		private void WriteStyleDefinition(XmlWriter writer) {

			writer.WriteStartElement("StyleDefinition");
			{

				// Fonts
				WriteFonts(writer);
				
				// Colors
				WriteColors(writer);

				// Images
				WriteImages(writer);

				// AdditionalSTyles
				WriteAdditionalStyles(writer);

			}
			writer.WriteEndElement();

		}

        private delegate void WriteStyleEntryContentDelegate(XmlWriter writer, StyleDataEntry entry);
        /// <summary>
        /// Single-type form; wraps the type in a one-element array.
        /// </summary>
        private void WriteStyleEntriesHelp(XmlWriter writer, string stCategoryTag, string stEntryTag, VisualizationStyleEntryType typeFilter, WriteStyleEntryContentDelegate contentWriter) {
            WriteStyleEntriesHelp(writer, stCategoryTag, stEntryTag, new VisualizationStyleEntryType[] { typeFilter }, contentWriter);
        }
        private void WriteStyleEntriesHelp(XmlWriter writer, string stCategoryTag, string stEntryTag, VisualizationStyleEntryType[] typesFilter, WriteStyleEntryContentDelegate contentWriter) {
			// One category element holds all matching entries in model order; with no matches it
			// is written empty.
			writer.WriteStartElement(stCategoryTag);
			{

				foreach (StyleDataEntry entry in FilterEntriesByType(typesFilter)) {

					// Written before the entry's element so the comment sits directly above it;
					// empty or null comments are skipped.
					WriteCommentIf(writer, entry.Comment);

					writer.WriteStartElement(stEntryTag);
					{
						writer.WriteAttributeString("name", entry.Name);
                        // Attributes must come before the delegate adds text or child elements,
                        // since XmlWriter accepts attributes only before content.
                        if (!string.IsNullOrEmpty(entry.Attributes)) {
                            writer.WriteAttributeString("attributes", entry.Attributes);
                        }
                        contentWriter(writer, entry);
					}
					writer.WriteEndElement(); // Style Entry

				}

			}
			writer.WriteEndElement(); // StyleEntries Category

		}


        private void WriteImageContentHelp(XmlWriter writer, StyleDataEntry entry) {
            // A concrete VisualizationStyleImage with a RelativePath writes that path, and any
            // other image writes ImageFilePath.
            IVisualizationStyleImage imageElem = (IVisualizationStyleImage)entry.Value;
            VisualizationStyleImage actElem = imageElem as VisualizationStyleImage;
            string stImageFile = actElem != null && actElem.RelativePath != null ? actElem.RelativePath : imageElem.ImageFilePath;
            writer.WriteString(stImageFile);
        }

        private void WriteImages(XmlWriter writer) {
            WriteStyleEntriesHelp(writer, "Images", "Image", VisualizationStyleEntryType.Image, WriteImageContentHelp);
        }

        private void WriteColorContentHelp(XmlWriter writer, StyleDataEntry entry) {
            Color color = (Color)entry.Value;
            // Two upper-case hex digits per channel in ARGB order, e.g. A=255, R=16, G=32, B=48
            // gives 0xFF102030.
            string stValue = string.Format("0x{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B); // ARGB
            writer.WriteString(stValue);
        }
        private void WriteColors(XmlWriter writer) {
            WriteStyleEntriesHelp(writer, "Colors", "Color", VisualizationStyleEntryType.Color, WriteColorContentHelp);
        }

        private void WriteAdditionylStylesContentHelp(XmlWriter writer, StyleDataEntry entry) {
            // The type attribute is written before the text. The value is cast to string for all
            // three types, Int included.
            writer.WriteAttributeString("type", Utilities.TypeToString(entry.Type));
            writer.WriteString((string)entry.Value);
        }
        private void WriteAdditionalStyles(XmlWriter writer) {
            WriteStyleEntriesHelp(writer, "AdditionalStyles", "Value", new VisualizationStyleEntryType[]{ VisualizationStyleEntryType.String, VisualizationStyleEntryType.FileContent, VisualizationStyleEntryType.Int }, WriteAdditionylStylesContentHelp);
        }

        private void WriteFontContentHelp(XmlWriter writer, StyleDataEntry entry) {
            IVisualizationStyleFont font = (IVisualizationStyleFont)entry.Value;
            writer.WriteElementString("FontName", font.Name);
            writer.WriteElementString("FontSize", font.Size.ToString());
            // Regular style writes no FontStyle element, so only non-default styles appear.
            if (font.Style != FontStyle.Regular) {
                writer.WriteElementString("FontStyle", Utilities.FontStyleToString(font.Style));
            }
            
        }
        private void WriteFonts(XmlWriter writer) {
            WriteStyleEntriesHelp(writer, "Fonts", "Font", VisualizationStyleEntryType.Font, WriteFontContentHelp);
        }

		private void WriteCommentIf(XmlWriter writer, string stOptComment) {
			if (!string.IsNullOrEmpty(stOptComment)) {
				writer.WriteComment(stOptComment);
			}
		}

		private IEnumerable<StyleDataEntry> FilterEntriesByType(VisualizationStyleEntryType[] visualizationStyleEntryTypes) {
			return Utilities.FilterEntriesByTypes(_model.Entries, visualizationStyleEntryTypes);
		}

		#endregion Save
		
		// === General Information
		#region ----------------- General Information stuff

		private void WriteGeneralInformation(XmlWriter writer) {
			writer.WriteStartElement("General");
			{

				WriteStringSection(writer);
				WriteStyleInfo(writer);

			}
			writer.WriteEndElement();
		}

		private void WriteStyleInfo(XmlWriter writer) {
			writer.WriteStartElement("StyleInfo");
			{
				writer.WriteElementString("Name", _model.Name);
				writer.WriteElementString("Company", _model.Company);
				writer.WriteElementString("Version", _model.VersionString);
			}
			writer.WriteEndElement();
		}

		private void WriteStringSection(XmlWriter writer) {
			writer.WriteStartElement("Strings");
			{
				// One Language element per language, each identified by its lang attribute.
				foreach (LocalizationLanguage language in _model.Localization.GetAllLanguages()) {
					WriteLanguageSection(writer, language);
				}
			}
			writer.WriteEndElement();
		}

		private static void WriteLanguageSection(XmlWriter writer, LocalizationLanguage language) {
			writer.WriteStartElement("Language");
			writer.WriteAttributeString("lang", language.Language);
			foreach (var items in language.GetAllTexts()) {
				writer.WriteStartElement("String");
				// Each text becomes a String element, with the key as identifier and the text as
				// content.
				writer.WriteAttributeString("identifier", items.Key);
				writer.WriteString(items.Value);
				writer.WriteEndElement();

			}
			writer.WriteEndElement();
		}

		#endregion General Information stuff

	}

	# endregion Serializer
}

#pragma warning restore 1591
