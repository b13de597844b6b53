using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace Tests
{
    public class ImagePrinterTests
    {
        /// <summary>The output path as the program builds it; libgdiplus writes it under this very name.</summary>
        private static readonly string Output = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MSP\\bimage1.bmp";

        private static readonly string Shipped = Path.Combine(Programs.Folder, "bimage.bmp");

        [DllImport("libc")]
        private static extern int unlink(string path);

        [Fact]
        public void PrinterWritesTheSerialPartAsTheSecondLine()
        {
            using (var msp = new MspFiles())
            {
                // The serial part is "abcd-efgh-ijkl-mnop-qrst", so the printed text is "IJKL-MN".
                msp.Add("_lsf", "abcd-efgh-ijkl-mnop-qrst|20261201");
                Assert.Equal(0, Print(path => File.Copy(Shipped, path)));
                try
                {
                    using (var printed = new Bitmap(Output))
                    using (var source = new Bitmap(Shipped))
                    {
                        Assert.Equal(PixelFormat.Format4bppIndexed, printed.PixelFormat);
                        Assert.Equal(source.Size, printed.Size);
                        Func<int, int, bool> darkInBand = (top, bottom) => Enumerable.Range(top, bottom - top)
                            .Any(y => Enumerable.Range(0, printed.Width).Any(x => printed.GetPixel(x, y).GetBrightness() < 0.5f));
                        // The first line is empty, so band 112–142 stays light. The second line is
                        // drawn from y 142.
                        Assert.False(darkInBand(112, 142));
                        Assert.True(darkInBand(142, 172));
                    }
                }
                finally
                {
                    // unlink takes the name byte for byte, backslashes included, as it was
                    // written.
                    unlink(Output);
                }
            }
        }

        [Fact]
        public void PrinterReturnsItsErrorCodes()
        {
            using (var msp = new MspFiles())
            {
                msp.Add("_lsf", "abcd-efgh-ijkl-mnop-qrst|20261201");
                // No bitmap is placed, so the read fails.
                Assert.Equal(-2, Print(path => { }));
                Assert.Equal(-3, Print(path =>
                {
                    using (var image = new Bitmap(10, 10, PixelFormat.Format24bppRgb))
                        image.Save(path, ImageFormat.Bmp);
                }));
                // With the output already present, the program gets an empty output name.
                msp.Add("bimage1.bmp", "");
                Assert.Equal(-4, Print(path => File.Copy(Shipped, path)));
            }
        }

        /// <summary>Runs "image printer.exe" from a new folder where placeBitmap may lay down bimage.bmp.</summary>
        private static int Print(Action<string> placeBitmap)
        {
            string folder = Programs.NewFolder();
            try
            {
                placeBitmap(Path.Combine(folder, "bimage.bmp"));
                // The program reads bimage.bmp relative to the working folder it is given.
                using (Child printer = Child.Mono(Path.Combine(Programs.Folder, "image printer.exe"), folder))
                    return printer.ExitCode;
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
