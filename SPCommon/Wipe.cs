using System;
using System.IO;
using System.Security.Cryptography;

namespace SPCommon
{
	/// <summary>
	/// Overwrites a file with random bytes, sector by sector, then deletes it.
	/// </summary>
	public class Wipe
	{
		private const int SectorSize = 512;

		public event EventHandler<PassInfoEventArgs> PassInfoEvent;
		public event EventHandler<SectorInfoEventArgs> SectorInfoEvent;
		public event EventHandler<WipeErrorEventArgs> WipeErrorEvent;

		/// <summary>
		/// Errors are raised as WipeErrorEvent, never thrown. A missing file is nothing to wipe.
		/// </summary>
		public void WipeFile(string path, int passes)
		{
			try
			{
				if (!File.Exists(path)) return;
				long length = new FileInfo(path).Length;
				int sectors = (int)((length + SectorSize - 1) / SectorSize);
				byte[] buffer = new byte[SectorSize];
				using (RandomNumberGenerator random = RandomNumberGenerator.Create())
				using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Write))
				{
					for (int pass = 1; pass <= passes; pass++)
					{
						PassInfoEvent?.Invoke(this, new PassInfoEventArgs(pass, passes));
						stream.Position = 0;
						for (int sector = 1; sector <= sectors; sector++)
						{
							SectorInfoEvent?.Invoke(this, new SectorInfoEventArgs(sector, sectors));
							random.GetBytes(buffer);
							stream.Write(buffer, 0, (int)Math.Min(SectorSize, length - stream.Position));
						}
						stream.Flush(true);
					}
				}
				File.Delete(path);
			}
			catch (Exception ex)
			{
				WipeErrorEvent?.Invoke(this, new WipeErrorEventArgs(ex));
			}
		}
	}
}
