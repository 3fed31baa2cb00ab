using System.Drawing.Printing;

namespace PELTELOR.ElreVia.PrintEngine
{
	/// <summary>
	/// A paper size in the page setup's format list. Two items are equal when they name the same
	/// paper of the same size, so a stored page setting finds its entry in the list.
	/// </summary>
	internal class PaperSizeItem
	{
		public readonly PaperSize PaperSize;

		public PaperSizeItem(PaperSize paperSize)
		{
			PaperSize = paperSize;
		}

		public override bool Equals(object obj)
		{
			PaperSizeItem other = obj as PaperSizeItem;
			return other != null && other.PaperSize != null && PaperSize != null
				&& other.PaperSize.Kind == PaperSize.Kind && other.PaperSize.PaperName == PaperSize.PaperName
				&& other.PaperSize.Width == PaperSize.Width && other.PaperSize.Height == PaperSize.Height;
		}

		public override int GetHashCode()
		{
			return PaperSize == null ? 0 : PaperSize.Width ^ (PaperSize.Height << 8);
		}

		public override string ToString()
		{
			return PaperSize == null ? string.Empty : PaperSize.PaperName;
		}
	}

	/// <summary>
	/// A paper source (tray) in the page setup's source list, equal by kind and name.
	/// </summary>
	internal class PaperSourceItem
	{
		public readonly PaperSource PaperSource;

		public PaperSourceItem(PaperSource paperSource)
		{
			PaperSource = paperSource;
		}

		public override bool Equals(object obj)
		{
			PaperSourceItem other = obj as PaperSourceItem;
			return other != null && other.PaperSource != null && PaperSource != null
				&& other.PaperSource.Kind == PaperSource.Kind && other.PaperSource.SourceName == PaperSource.SourceName;
		}

		public override int GetHashCode()
		{
			return PaperSource == null ? 0 : (int)PaperSource.Kind;
		}

		public override string ToString()
		{
			return PaperSource == null ? string.Empty : PaperSource.SourceName;
		}
	}

	/// <summary>
	/// A print quality in the page setup's quality list, equal by kind and resolution. A custom
	/// resolution shows its dots per inch, a named one its kind.
	/// </summary>
	internal class PrinterResolutionItem
	{
		public readonly PrinterResolution PrinterResolution;

		public PrinterResolutionItem(PrinterResolution printerResolution)
		{
			PrinterResolution = printerResolution;
		}

		public override bool Equals(object obj)
		{
			PrinterResolutionItem other = obj as PrinterResolutionItem;
			return other != null && other.PrinterResolution != null && PrinterResolution != null
				&& other.PrinterResolution.Kind == PrinterResolution.Kind
				&& other.PrinterResolution.X == PrinterResolution.X && other.PrinterResolution.Y == PrinterResolution.Y;
		}

		public override int GetHashCode()
		{
			return PrinterResolution == null ? 0 : PrinterResolution.X ^ (PrinterResolution.Y << 8);
		}

		public override string ToString()
		{
			if (PrinterResolution == null)
				return string.Empty;
			if (PrinterResolution.Kind == PrinterResolutionKind.Custom)
				return string.Format("{0} x {1} dpi", PrinterResolution.X, PrinterResolution.Y);
			return PrinterResolution.Kind.ToString();
		}
	}
}
