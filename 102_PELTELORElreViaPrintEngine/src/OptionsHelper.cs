/*
 * Stores and retrieves the print layouts (header, footer, title page), page and printer settings,
 * and document settings in the user's option storage under one fixed sub key. Each getter returns
 * the stored value only when it exists with the expected type; otherwise it builds a default that
 * is not written back, so a caller must pass that default to the matching setter to keep it. Page
 * and printer settings are kept as byte arrays written with BinaryFormatter. On reading, a binder
 * limits which types may be resolved, and under Mono a surrogate selector replaces the default
 * serialization of both settings classes when writing and reading.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.PrintEngine
{
	public abstract class OptionsHelper
	{
		#region Header
		/// <summary>
		/// Default header: one cell that draws only its bottom border, centres the text {Chapter}
		/// in both directions and is 50 units high. A stored value of another type is ignored and
		/// this default is returned.
		/// </summary>
		public static HeaderFooter GetHeader()
		{
			if (OptionKey.HasValue(HEADER, typeof(HeaderFooter)))
				return (HeaderFooter) OptionKey[HEADER];
			
			HeaderFooter header = new HeaderFooter();
			header.Rows = 1;
			header.Columns = 1;
			header.SetLeftBorder(0, 0, new CellBorder(false, 0.5F, Color.Black));
			header.SetTopBorder(0, 0, new CellBorder(false, 0.5F, Color.Black)); 
			header.SetRightBorder(0, 0, new CellBorder(false, 0.5F, Color.Black));
			header.SetBottomBorder(0, 0, new CellBorder(true, 0.5F, Color.Black));
			header.SetHorizontalAlignment(0, 0, StringAlignment.Center);
			header.SetVerticalAlignment(0, 0, StringAlignment.Center);
			header.SetRowHeight(0, 50);
			header.SetContent(0, 0, new TextCellContent("{Chapter}"));

			return header;
		}
		
		/// <summary>
		/// Rejects null before overwriting the stored header; the footer and title page setters
		/// follow the same rule.
		/// </summary>
		public static void SetHeader(HeaderFooter header)
		{
			if (header == null)
				throw new ArgumentNullException("header");
			OptionKey[HEADER] = header;
		}
		#endregion
		
		#region Footer
		/// <summary>
		/// Default footer: two rows by two columns. The top row draws a top border across both
		/// columns. The left column shows {File} over {Date} {Time}, aligned near. Cell (0, 1)
		/// spans both rows and shows the page text, aligned far. Both rows are 50 units high.
		/// </summary>
		public static HeaderFooter GetFooter()
		{
			if (OptionKey.HasValue(FOOTER, typeof(HeaderFooter)))
				return (HeaderFooter) OptionKey[FOOTER];
			
			HeaderFooter footer = new HeaderFooter();
			footer.Rows = 2;
			footer.Columns = 2;

            footer.SetLeftBorder(0, 0, new CellBorder(false, 0.5F, Color.Black));
            footer.SetTopBorder(0, 0, new CellBorder(true, 0.5F, Color.Black));
            footer.SetRightBorder(0, 0, new CellBorder(false, 0.5F, Color.Black));
            footer.SetBottomBorder(0, 0, new CellBorder(false, 0.5F, Color.Black));
            footer.SetHorizontalAlignment(0, 0, StringAlignment.Near);
            footer.SetVerticalAlignment(0, 0, StringAlignment.Center);
            footer.SetContent(0, 0, new TextCellContent("{File}"));

			footer.SetLeftBorder(0, 1, new CellBorder(false, 0.5F, Color.Black));
            footer.SetTopBorder(0, 1, new CellBorder(true, 0.5F, Color.Black));
            footer.SetRightBorder(0, 1, new CellBorder(false, 0.5F, Color.Black));
            footer.SetBottomBorder(0, 1, new CellBorder(false, 0.5F, Color.Black));
            footer.SetHorizontalAlignment(0, 1, StringAlignment.Far);
            footer.SetVerticalAlignment(0, 1, StringAlignment.Center);
			footer.SetContent(0, 1, new TextCellContent("Page {Page} of {Pages}"));
			footer.SetRowSpanning(0, 1, 2);

			footer.SetLeftBorder(1, 0, new CellBorder(false, 0.5F, Color.Black));
            footer.SetTopBorder(1, 0, new CellBorder(false, 0.5F, Color.Black));
            footer.SetRightBorder(1, 0, new CellBorder(false, 0.5F, Color.Black));
            footer.SetBottomBorder(1, 0, new CellBorder(false, 0.5F, Color.Black));
            footer.SetHorizontalAlignment(1, 0, StringAlignment.Near);
            footer.SetVerticalAlignment(1, 0, StringAlignment.Center);
			footer.SetContent(1, 0, new TextCellContent("{Date} {Time}"));

			footer.SetRowHeight(0, 50);
			footer.SetRowHeight(1, 50);			

			return footer;
		}
		public static void SetFooter(HeaderFooter footer)
		{
			if (footer == null)
				throw new ArgumentNullException("footer");
			OptionKey[FOOTER] = footer;
		}
		#endregion
		
		#region Title Page
		/// <summary>
		/// Default title page: four rows by two columns, with no borders drawn. Row 0 spans both
		/// columns, holds a 16-point sans-serif heading and is 500 units high. Rows 1 to 3 pair a
		/// label in column 0 with a braced field in column 1 and are 100 units high. Column 0 has a
		/// fixed width of 300; column 1's width is left unset.
		/// </summary>
		public static HeaderFooter GetTitlePage()
		{
			if (OptionKey.HasValue(TITLE_PAGE, typeof(HeaderFooter)))
				return (HeaderFooter) OptionKey[TITLE_PAGE];
			
			HeaderFooter titlePage = new HeaderFooter();
			titlePage.Rows = 4;
			titlePage.Columns = 2;
            
			titlePage.SetContent(0, 0, new TextCellContent("Project Documentation"));
			titlePage.SetFont(0, 0, new Font(FontFamily.GenericSansSerif, 16));
            titlePage.SetLeftBorder(0, 0, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetTopBorder(0, 0, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetRightBorder(0, 0, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetBottomBorder(0, 0, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetColumnSpanning(0, 0, 2);

			titlePage.SetContent(1, 0, new TextCellContent("File:"));
			titlePage.SetLeftBorder(1, 0, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetTopBorder(1, 0, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetRightBorder(1, 0, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetBottomBorder(1, 0, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetContent(1, 1, new TextCellContent("{File}"));
            titlePage.SetLeftBorder(1, 1, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetTopBorder(1, 1, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetRightBorder(1, 1, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetBottomBorder(1, 1, new CellBorder(false, 0.5F, Color.Black));

			titlePage.SetContent(2, 0, new TextCellContent("Date:"));
            titlePage.SetLeftBorder(2, 0, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetTopBorder(2, 0, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetRightBorder(2, 0, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetBottomBorder(2, 0, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetContent(2, 1, new TextCellContent("{Date}"));
            titlePage.SetLeftBorder(2, 1, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetTopBorder(2, 1, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetRightBorder(2, 1, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetBottomBorder(2, 1, new CellBorder(false, 0.5F, Color.Black));

			titlePage.SetContent(3, 0, new TextCellContent("Profile:"));
            titlePage.SetLeftBorder(3, 0, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetTopBorder(3, 0, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetRightBorder(3, 0, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetBottomBorder(3, 0, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetContent(3, 1, new TextCellContent("{Profile}"));
            titlePage.SetLeftBorder(3, 1, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetTopBorder(3, 1, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetRightBorder(3, 1, new CellBorder(false, 0.5F, Color.Black));
            titlePage.SetBottomBorder(3, 1, new CellBorder(false, 0.5F, Color.Black));

			titlePage.SetRowHeight(0, 500);
			titlePage.SetRowHeight(1, 100);
			titlePage.SetRowHeight(2, 100);
			titlePage.SetRowHeight(3, 100);
			titlePage.SetColumnWidth(0, new AbsoluteColumnWidth(300));

			return titlePage;

		}
		public static void SetTitlePage(HeaderFooter titlePage)
		{
			if (titlePage == null)
				throw new ArgumentNullException("titlePage");
			OptionKey[TITLE_PAGE] = titlePage;
		}
		#endregion
		
		#region Page/Printer Settings
		/// <summary>
		/// Always yields two objects. Each starts as a fresh default and is replaced only if stored
		/// bytes of type byte[] exist for it, so saved page settings can be paired with default
		/// printer settings or the other way round. Deserialization errors, including the binder's
		/// refusal of an unexpected type, propagate to the caller.
		/// </summary>
		public static void GetPageAndPrinterSettings(out PageSettings pageSettings, out PrinterSettings printerSettings)
		{
			pageSettings = new PageSettings();
			printerSettings = new PrinterSettings();
			
			byte[] dbPageSettings;
			if (OptionKey.HasValue(PAGE_SETTINGS, typeof(byte[])))
				dbPageSettings = (byte[]) OptionKey[PAGE_SETTINGS];
			else
				dbPageSettings = null;
			
			byte[] dbPrinterSettings;
			if (OptionKey.HasValue(PRINTER_SETTINGS, typeof(byte[])))
				dbPrinterSettings = (byte[]) OptionKey[PRINTER_SETTINGS];
			else
				dbPrinterSettings = null;
			
			if (dbPageSettings != null)
			{
				ChunkedMemoryStream stream = new ChunkedMemoryStream(dbPageSettings);
				BinaryFormatter formatter = new BinaryFormatter();
				// The binder resolves only System.Drawing.Printing types; the surrogate, installed
				// only under Mono, rebuilds the object from its listed properties.
				formatter.Binder = new PrintSettingsBinder();
				MonoPrintSettingsSurrogate.Use(formatter);
				pageSettings = (PageSettings) formatter.Deserialize(stream);
				stream.Close();
			}
			
			if (dbPrinterSettings != null)
			{
				ChunkedMemoryStream stream = new ChunkedMemoryStream(dbPrinterSettings);
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Binder = new PrintSettingsBinder();
				MonoPrintSettingsSurrogate.Use(formatter);
				printerSettings = (PrinterSettings) formatter.Deserialize(stream);
				stream.Close();
			}
		}
		
		/// <summary>
		/// Both arguments are required. Each is serialized separately into its own byte array with
		/// the Mono surrogate applied, so the bytes match what GetPageAndPrinterSettings reads on
		/// the same runtime. Page settings are stored first, so if the printer settings fail to
		/// serialize, the page settings are already saved.
		/// </summary>
		public static void SetPageAndPrinterSettings(PageSettings pageSettings, PrinterSettings printerSettings)
		{
			if (pageSettings == null)
				throw new ArgumentNullException("pageSettings");
			if (printerSettings == null)
				throw new ArgumentNullException("printerSettings");
			
			ChunkedMemoryStream stream = new ChunkedMemoryStream();
			BinaryFormatter formatter = new BinaryFormatter();
			MonoPrintSettingsSurrogate.Use(formatter);
			formatter.Serialize(stream, pageSettings);
			stream.Close();
			OptionKey[PAGE_SETTINGS] = stream.ToArray();
			
		    stream = new ChunkedMemoryStream();
		    formatter = new BinaryFormatter();
		    MonoPrintSettingsSurrogate.Use(formatter);
		    formatter.Serialize(stream, printerSettings);
		    stream.Close();
		    OptionKey[PRINTER_SETTINGS] = stream.ToArray();
		}
		
		/// <summary>
		/// Mono's PrinterSettings and PageSettings are marked serializable but hold what is not (the
		/// printing service, the printer's lists of papers and resolutions) or what the binder
		/// refuses (a RectangleF): under Mono they are kept by their settings and made anew from
		/// them, for their printer.
		/// </summary>
		private sealed class MonoPrintSettingsSurrogate : SurrogateSelector, ISerializationSurrogate
		{
			/// <summary>
			/// Properties saved and restored for PrinterSettings, in this order; PrinterName comes
			/// first, so the printer is chosen before the other values are assigned.
			/// </summary>
			private static readonly string[] s_printerSettings = { "PrinterName", "Copies", "Collate", "Duplex", "MinimumPage", "MaximumPage", "FromPage", "ToPage", "PrintRange", "PrintToFile", "PrintFileName" };
			/// <summary>
			/// Properties kept for PageSettings; the PrinterSettings it belongs to is saved
			/// separately, ahead of these.
			/// </summary>
			private static readonly string[] s_pageSettings = { "Color", "Landscape", "Margins", "PaperSize", "PaperSource", "PrinterResolution" };

			/// <summary>
			/// Detects Mono by the presence of the Mono.Runtime type and does nothing on other
			/// runtimes, leaving the formatter's default serialization in place. Under Mono, one
			/// instance serves as both selector and surrogate for the two settings types,
			/// registered for the formatter's own streaming context.
			/// </summary>
			public static void Use(IFormatter formatter)
			{
				if (Type.GetType("Mono.Runtime") == null)
					return;
				MonoPrintSettingsSurrogate selector = new MonoPrintSettingsSurrogate();
				selector.AddSurrogate(typeof(PrinterSettings), formatter.Context, selector);
				selector.AddSurrogate(typeof(PageSettings), formatter.Context, selector);
				formatter.SurrogateSelector = selector;
			}

			/// <summary>
			/// Writes the named properties, read by reflection. A PageSettings also writes its
			/// PrinterSettings, which the formatter serializes through this same surrogate.
			/// </summary>
			public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
			{
				if (obj is PageSettings)
					info.AddValue("PrinterSettings", ((PageSettings) obj).PrinterSettings);
				foreach (string stName in obj is PageSettings ? s_pageSettings : s_printerSettings)
					info.AddValue(stName, obj.GetType().GetProperty(stName).GetValue(obj, null));
			}

			/// <summary>
			/// The formatter passes in an instance that has not been constructed. Invoking the
			/// constructor on that existing object runs its normal setup in place: a PageSettings
			/// gets its restored PrinterSettings, and a PrinterSettings uses the parameterless
			/// constructor. The saved properties are then assigned back in list order, and the same
			/// object is returned.
			/// </summary>
			public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
			{
				if (obj is PageSettings)
					typeof(PageSettings).GetConstructor(new Type[] { typeof(PrinterSettings) }).Invoke(obj, new object[] { info.GetValue("PrinterSettings", typeof(PrinterSettings)) });
				else
					typeof(PrinterSettings).GetConstructor(Type.EmptyTypes).Invoke(obj, null);
				foreach (string stName in obj is PageSettings ? s_pageSettings : s_printerSettings)
				{
					PropertyInfo property = obj.GetType().GetProperty(stName);
					property.SetValue(obj, info.GetValue(stName, property.PropertyType), null);
				}
				return obj;
			}
		}

		private sealed class PrintSettingsBinder : SerializationBinder
		{
			/// <summary>
			/// Resolves a type only when its full name starts with System.Drawing.Printing. and its
			/// assembly name starts with System.Drawing followed by a comma. Anything else,
			/// including null names, throws. For example, System.Drawing.Printing.Margins from
			/// System.Drawing, Version=… is resolved, while System.Drawing.RectangleF is refused.
			/// The comma also excludes assemblies whose names merely begin with System.Drawing,
			/// such as System.Drawing.Design.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName != null && typeName.StartsWith("System.Drawing.Printing.", StringComparison.Ordinal) &&
				    assemblyName != null && assemblyName.StartsWith("System.Drawing,", StringComparison.Ordinal))
					return Type.GetType(typeName + ", " + assemblyName);
				throw new SerializationException("Unexpected type in stored print settings: " + typeName);
			}
		}
		#endregion
		
		#region DocumentSettings
		/// <summary>
		/// Returns the stored settings or a new default instance, which is not stored until
		/// assigned; assigning null throws.
		/// </summary>
		public static DocumentSettings DocumentSettings
		{
			get
			{
				if (OptionKey.HasValue(DOCUMENT_SETTINGS, typeof(DocumentSettings)))
					return (DocumentSettings) OptionKey[DOCUMENT_SETTINGS];
				else
					return new DocumentSettings();
			}
			
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				OptionKey[DOCUMENT_SETTINGS] = value;
			}
		}
		#endregion
		
		/// <summary>
		/// The user-level sub key is looked up again through SystemInstances.OptionStorage on every
		/// access rather than cached.
		/// </summary>
		private static IOptionKey OptionKey
		{
			get {return PELTELOR.ElreVia.Core.SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY);}
		}

		/// <summary>
		/// The class is abstract and its constructor protected, so it cannot be instantiated
		/// itself; every other member is static.
		/// </summary>
		protected OptionsHelper()
		{
		}
		
		/// <summary>
		/// Renaming any of these value names or the sub key leaves values already stored under the
		/// old name unread.
		/// </summary>
		private static readonly string HEADER          = "Header";
		private static readonly string FOOTER          = "Footer";
		private static readonly string TITLE_PAGE      = "TitlePage";
		private static readonly string DOCUMENT_SETTINGS = "DocumentSettings";
		private static readonly string PAGE_SETTINGS   = "PageSettings";
		private static readonly string PRINTER_SETTINGS= "PrinterSettings";
		private static readonly string SUB_KEY         = "{A50130B7-7601-4571-8749-3172B739A380}";
	}
}
