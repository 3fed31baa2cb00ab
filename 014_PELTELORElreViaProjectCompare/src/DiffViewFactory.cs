/*
 * Supplies the host with the caption, description and icons for the DiffView, all read from the
 * assembly resources, and builds a new DiffView on each Create call.
 */
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ProjectCompare.Properties;

namespace PELTELOR.ElreVia.ProjectCompare
{
	/// <summary>
	/// Implements the IViewFactory interface for the <see cref="DiffView"/>.
	/// </summary>
	[TypeGuid("{D88D5B21-A5A3-44be-9A00-A0C03DAB7E84}")]
	public class DiffViewFactory : IViewFactory
	{
		/// <inheritdoc />
		public string Name
		{
			get
			{
				return Resources.DiffViewCaption;
			}
		}

		/// <inheritdoc />
		public string Description
		{
			get
			{
				return Resources.DiffViewDescription;
			}
		}

		/// <inheritdoc />
		public Icon SmallIcon
		{
			get
			{
				return Resources.DiffViewSmallIcon;
			}
		}

		/// <inheritdoc />
		public Icon LargeIcon
		{
			get
			{
				// The large icon reuses the small one, so both sizes show the same image.
				return this.SmallIcon;
			}
		}

		/// <inheritdoc />
		public IView Create()
		{
			return new DiffView();
		}
	}
}
