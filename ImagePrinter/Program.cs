/*
 * Loads an indexed 4-bit bitmap from the working directory and draws text lines onto it. It saves
 * the result, still 4-bit and in the source palette, as a BMP in the MSP folder under common
 * application data. Main fills only the second text line, with a slice of the license from
 * ClientInfo. Drawing happens on a 24-bit copy, because GDI+ cannot create a Graphics object on an
 * indexed image. Each pixel is then mapped back to its nearest palette entry. Main returns 0 on
 * success or one of the negative codes as the exit code.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;


namespace MideRel
{
	class Program
	{
		/// <summary>
		/// Initialized before Main runs, so ClientInfo can end the process with -1 before any image
		/// work starts.
		/// </summary>
		static ClientInfo _clientInfo = new ClientInfo();
		
		const int ARGUMENTS_ERROR = -1;
		const int FAILED_READING_SOURCE_IMAGE = -2;
		const int WRONG_SOURCE_IMAGE_FORMAT = -3;
		const int FAILED_WRITING_OUTPUT_IMAGE = -4;


		static int Main(string[] args)
		{	
										
			string sourceFile = "bimage.bmp";

			string[] linesToPrint = new string[3];
			Color[] textColors =
			{
				Color.Black, Color.Black, Color.Black
			};
						
            // Takes the characters at indexes 10 through 16. "ABCDEFGHIJklmnopqRST" yields
            // "KLMNOPQ". The license must be at least 17 characters long, or Substring throws.
            linesToPrint[1] = _clientInfo.License.Substring(10, 7).ToUpperInvariant();

			return PrintLinesInBitmapFile(sourceFile, linesToPrint, textColors);
		}

		static int PrintLinesInBitmapFile(string sourceBitmapFile, string[] linesToPrint, Color[] textColors)
		{	
			Bitmap sourceImage = null;

			try
			{
				sourceImage = (Bitmap)Bitmap.FromFile(sourceBitmapFile);
			}
			catch
			{
				return FAILED_READING_SOURCE_IMAGE;
			}
			

			// Only 4-bit indexed sources are accepted, because the encoder packs two palette
			// indices per byte using this image's palette.
			if (sourceImage.PixelFormat != PixelFormat.Format4bppIndexed)
			{
				sourceImage.Dispose();
				return WRONG_SOURCE_IMAGE_FORMAT;
			}

			Bitmap printedImage = PrintLinesInBitmap(sourceImage, linesToPrint, textColors);
			
			// If the output file already exists, the name is empty and Save throws. The method
			// then returns FAILED_WRITING_OUTPUT_IMAGE, so an existing output is never
			// overwritten.
			string outputImageFileName = GenerateOutputFileName(sourceBitmapFile);

			try
			{	
				printedImage.Save(outputImageFileName, ImageFormat.Bmp);
			}
			catch
			{
				return FAILED_WRITING_OUTPUT_IMAGE;
			}
			finally
			{
				sourceImage.Dispose();
			}

			return 0;
		}
		static Bitmap PrintLinesInBitmap(Bitmap sourceImage, string[] linesToPrint, Color[] textColors)
		{
			Bitmap imageCopy24pp = new Bitmap(sourceImage.Width, sourceImage.Height, PixelFormat.Format24bppRgb);
			Graphics g = Graphics.FromImage(imageCopy24pp);

             
			g.DrawImage(sourceImage, 0, 0, sourceImage.Width, sourceImage.Height);
            
			Font printFont = new Font("Arial",14, FontStyle.Regular);
            // Exactly three slots are read, so both arrays need at least three entries. Null or
            // empty lines are skipped, leaving their rows blank.
            for (int i = 0; i < 3; ++i)
			{
				if (string.IsNullOrEmpty(linesToPrint[i]))
					continue;

				using (Brush textBrush = new SolidBrush(textColors[i]))
				{
					// Rows start 30 pixels apart at x=100: y=112, 142 and 172. The license slice
					// in slot 1 lands at y=142.
					g.DrawString(linesToPrint[i], printFont, textBrush, new PointF(100,112 + i * 30));
				}
			}

			printFont.Dispose();
			g.Dispose();

			// Reusing the source palette keeps index meanings identical to the input file.
			Bitmap encodedImage = EncodeAs4bppImage(imageCopy24pp, sourceImage.Palette);

			imageCopy24pp.Dispose();
			
			return encodedImage;
		}

		/// <summary>
		/// Rows are walked by stride, which absorbs row padding in both buffers. Even x values go
		/// into a byte's high nibble and odd x values into its low nibble; the byte pointer
		/// advances after each odd pixel. With width 5, pixels 0–1 fill byte 0, pixels 2–3 fill
		/// byte 1, and pixel 4 sets only byte 2's high nibble. Format24bppRgb stores pixels as
		/// blue, green, red, so pRgb[2] is red.
		/// </summary>
		static unsafe Bitmap EncodeAs4bppImage(Bitmap rgbImage, ColorPalette palette)
		{
			int width = rgbImage.Width;
			int height = rgbImage.Height;

			Bitmap encodedImage = new Bitmap(width, height, PixelFormat.Format4bppIndexed);
			encodedImage.Palette = palette;
			BitmapData rgbImageData = rgbImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, rgbImage.PixelFormat);
			BitmapData encodedImageData = encodedImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, encodedImage.PixelFormat);
			byte* pRgbBits = (byte*)rgbImageData.Scan0.ToPointer();
			byte* pEncodedBits = (byte*)encodedImageData.Scan0.ToPointer();

			int rgbDelta = rgbImageData.Stride;
			int encodedDelta = encodedImageData.Stride;

			for (int y = 0; y < height; ++y)
			{
				byte* pRgb = pRgbBits + y * rgbDelta;
				byte* pEncodedBit = pEncodedBits + y * encodedDelta;
				for (int x = 0; x < width; ++x)
				{
					if (x % 2 == 0)
					{
						int colorIndex = GetClosestColor(pRgb[2], pRgb[1], pRgb[0], palette.Entries);
						*pEncodedBit |= (byte)(colorIndex << 4);
					}
					else
					{
						int colorIndex = GetClosestColor(pRgb[2], pRgb[1], pRgb[0], palette.Entries);
						*pEncodedBit |= (byte)colorIndex;
						++pEncodedBit;
					}

					pRgb += 3;
				}
			}

			rgbImage.UnlockBits(rgbImageData);
			encodedImage.UnlockBits(encodedImageData);

			return encodedImage;
		}

		/// <summary>
		/// Uses squared RGB distance. Strict &lt; makes ties go to the lowest index, and an empty
		/// palette returns 0. For example, pixel (250,10,10) is 62700 from black but 225 from
		/// (255,0,0), so red wins. The largest possible distance, 195075, fits in an int.
		/// </summary>
		static int GetClosestColor(byte r, byte g, byte b, Color[] palette)
		{
			int colorIndex = 0;
			int minDistance = int.MaxValue;

			for (int i = 0, iLimit = palette.Length; i < iLimit; ++i)
			{
				int dR = r - palette[i].R;
				int dG = g - palette[i].G;
				int dB = b - palette[i].B;

				int dRGB = dR * dR + dG * dG + dB * dB;

				if (dRGB < minDistance)
				{
					minDistance = dRGB;
					colorIndex = i;
				}
			}

			return colorIndex;
		}

		/// <summary>
		/// The path is fixed regardless of the input name; an empty string signals that the file
		/// already exists.
		/// </summary>
		static string GenerateOutputFileName(string inputFileName)
		{
			String commonApplicationData =  Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			string outputImageFileName = commonApplicationData + "\\MSP\\bimage1.bmp";
			
			if (File.Exists(outputImageFileName))
			{
				return "";
			}

			return outputImageFileName;
		}

		static int ShowArgumentsError(string message)
		{
			return 0;
		}

		static void ShowError(string message)
		{
		}

		/// <summary>
		/// Prints usage text and returns ARGUMENTS_ERROR as the exit code.
		/// </summary>
		static int ShowHelp()
		{
			Console.WriteLine("Syntax: \"image printer.exe\" -f <source_bitmap> [arguments]\r\n");
			Console.WriteLine("Supported arguments:");
			Console.WriteLine("  -l1 <text>: first line of text to print;");
			Console.WriteLine("  -l2 <text>: second line of text to print;");
			Console.WriteLine("  -l3 <text>: third line of text to print;");
			Console.WriteLine("  -c1 #XXXXXX: color of the first text line (HTML format);");
			Console.WriteLine("  -c2 #XXXXXX: color of the second text line (HTML format);");
			Console.WriteLine("  -c3 #XXXXXX: color of the third text line (HTML format).");
			Console.WriteLine("\r\n");

			return ARGUMENTS_ERROR;
		}
	}
}
