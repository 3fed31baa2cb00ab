namespace PELTELOR.ElreVia.VisuGenerated
{
	using System;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;

	/// <summary>
	/// Interface of a generated compiled visualization instance to the paint information.
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IGeneratedPaintResult)]
	[ReleasedInterface]
	public interface IGeneratedPaintResult
	{
		/// <summary>
		/// Indicates that the paint information is valid.
		/// </summary>
		bool IsPaintInformationValid {get;}
       
		/// <summary>
		/// Releases the paint information (marking that the buffer can be overwritten) .
		/// </summary>
		void ReleasePaintInformation();

		/// <summary>
		/// Byte array containing the paint information.
		/// </summary>
		byte[] PaintInformation {get;}
      
		/// <summary>
		/// Number of valid commands.
		/// </summary>
		int AvailableCommandCount {get;}

		/// <summary>
		/// Byte order of the paint information.
		/// </summary>
		bool IsIntelByteOrder {get;}

	}
}
