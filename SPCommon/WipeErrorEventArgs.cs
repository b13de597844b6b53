using System;

namespace SPCommon
{
	/// <summary>
	/// Contains details of the exception thrown by a wipe operation.
	/// </summary>
	public class WipeErrorEventArgs : EventArgs
	{
		private readonly Exception e;

		/// <summary>
		/// Creates an instance of the WipeErrorEventArgs with the specified exception.
		/// </summary>
		public WipeErrorEventArgs(Exception error)
		{
			// The exception is kept as passed; null is stored without a check.
			e = error;
		}

		/// <summary>
		/// Gets the exception.
		/// </summary>
		public Exception WipeError
		{
			get { return e; }
		}
	}
}
