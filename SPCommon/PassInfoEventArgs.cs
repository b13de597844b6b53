using System;

namespace SPCommon
{
	/// <summary>
	/// Contains event data describing the current pass number and the total passes in a wipe operation.
	/// </summary>
	public class PassInfoEventArgs : EventArgs
	{
		private readonly int cPass;
		private readonly int tPass;

		/// <summary>
		/// Creates an instance of the PassInfoEventArgs with the specified current pass and total passes.
		/// </summary>
		public PassInfoEventArgs(int currentPass, int totalPasses)
		{
			// Values are stored as given, with no check that the current pass lies within the
			// total.
			cPass = currentPass;
			tPass = totalPasses;
		}

		/// <summary>
		/// Gets the current pass in a wipe operation.
		/// </summary>
		public int CurrentPass
		{
			get { return cPass; }
		}

		/// <summary>
		/// Gets the total passes in a wipe operation.
		/// </summary>
		public int TotalPasses
		{
			get { return tPass; }
		}
	}
}
