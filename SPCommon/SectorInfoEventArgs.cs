using System;

namespace SPCommon
{
	/// <summary>
	/// Contains event data describing the current sector number and total number of sectors in a wipe operation.
	/// </summary>
	public class SectorInfoEventArgs : EventArgs
	{
		private readonly int cSector;
		private readonly int tSectors;

		/// <summary>
		/// Creates an instance of the SectorInfoEventArgs with the specified current sector and total sectors.
		/// </summary>
		public SectorInfoEventArgs(int currentSector, int totalSectors)
		{
			// Values are stored as given, with no check that the current sector lies within the
			// total.
			cSector = currentSector;
			tSectors = totalSectors;
		}

		/// <summary>
		/// Gets the current sector number.
		/// </summary>
		public int CurrentSector
		{
			get { return cSector; }
		}

		/// <summary>
		/// Gets the total sector count in this wipe.
		/// </summary>
		public int TotalSectors
		{
			get { return tSectors; }
		}
	}
}
