/*
 * Tests the QR code program end to end by running its built DLL through dotnet with a message, an
 * output path and a key, then reading the 24-bit BMP it writes back into a pixel buffer that ZXing
 * decodes. Make relies on Run returning zero before it opens the file. The margin test checks both
 * messages against two keys: the version of the first size entry in CBBSizes.xml, and 41.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Xunit;
using ZXing;

namespace QRCode.Tests
{
    public class ProgramTests
    {
        // Runs the built program as a user does and returns its exit code.
        static int Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "QRCode.dll"));
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            // Draining stderr before WaitForExit keeps the child from blocking on a full pipe.
            process.StandardError.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }

        // Writes the code of message under the key and returns its side and what it decodes to.
        static (int Side, string Text) Make(string message, string key)
        {
            var file = Path.Combine(AppContext.BaseDirectory, Guid.NewGuid() + ".bmp");
            Assert.Equal(0, Run(message, file, key));
            var bmp = File.ReadAllBytes(file);
            // Standard BMP header fields: pixel data offset at byte 10, width at 18, height at 22.
            int offset = BitConverter.ToInt32(bmp, 10), width = BitConverter.ToInt32(bmp, 18), height = BitConverter.ToInt32(bmp, 22);
            Assert.Equal(width, height);
            var pixels = new byte[width * height * 3];
            // For example, a side of 25 gives 75 data bytes padded to 76 per row, and image row y
            // comes from file row 24 - y.
            for (int y = 0; y < height; y++)   // BMP rows go bottom-up, each padded to 4 bytes
                Array.Copy(bmp, offset + (height - 1 - y) * ((width * 3 + 3) & ~3), pixels, y * width * 3, width * 3);
            var result = new BarcodeReaderGeneric().Decode(new RGBLuminanceSource(pixels, width, height, RGBLuminanceSource.BitmapFormat.BGR24));
            // A failed decode yields null Text, which the caller's equality assert rejects.
            return (width, result?.Text);
        }

        [Fact]
        public void EncodesTheMessageWithTheMarginOfTheKey()
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(AppContext.BaseDirectory, "CBBSizes.xml"));
            var size = (XmlElement)doc.DocumentElement.SelectSingleNode("size");
            foreach (var message in new[] { "hello, QR", "二维码测试" })
            {
                var listed = Make(message, size.GetAttribute("version"));
                var unlisted = Make(message, "41");
                Assert.Equal(message, listed.Text);
                Assert.Equal(message, unlisted.Text);
                // The side difference between the two keys must equal that entry's qrSize
                // attribute.
                Assert.Equal(int.Parse(size.GetAttribute("qrSize")), listed.Side - unlisted.Side);
            }
        }

        [Fact]
        public void FewerThanThreeArgumentsWritesNothing()
        {
            var file = Path.Combine(AppContext.BaseDirectory, "two.bmp");
            Assert.NotEqual(0, Run("hello", file));
            // A nonzero exit is not enough; no output file may be created either.
            Assert.False(File.Exists(file));
        }
    }
}
