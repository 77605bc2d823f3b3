/*
 * Exercises QueuePrintConfig, which renders a queue ticket bitmap from a JSON template. The
 * template's elements (pictures, ticket number, other text fields and a QR code) are placed by
 * left, top, width and height. Pictures come from base64 text or from an address passed to
 * CreateQueueBitmap, and the results are probed by pixel colour instead of compared whole. An
 * empty or unparsable template gives null. QueuePrintConfig also maps raw printer status codes to
 * message names through GetErrorMsg, which is generic over the printer type and is reached by
 * reflection.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ixneNor;
using IxneNor.Printer;
using Xunit;

namespace RendaDex.Media.Tests
{
    public class TicketPrintTests
    {
        /// <summary>
        /// A 4x4 solid red PNG as base64; stretched into a 40x40 box, any pixel inside that box
        /// should come out red.
        /// </summary>
        private static string RedSquareBase64()
        {
            using (var bmp = new Bitmap(4, 4))
            using (var ms = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Red);
                bmp.Save(ms, ImageFormat.Png);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// A 400x200 ticket with the red picture in the top-left 40x40 box and the ticket number in
        /// bold size 32 at (60,10). The caller's element JSON is appended verbatim as the last
        /// element.
        /// </summary>
        private static string Template(string textField) =>
            "{\"width\":400,\"height\":200,\"elements\":[" +
            "{\"type\":\"printpicture\",\"src\":\"" + RedSquareBase64() + "\",\"left\":0,\"top\":0,\"width\":40,\"height\":40}," +
            "{\"type\":\"printticket\",\"fontName\":\"DejaVu Sans\",\"fontSize\":32,\"left\":60,\"top\":10,\"bold\":\"true\"}," +
            textField + "]}";

        /// <summary>
        /// Returns true if any pixel in the half-open box from (x0,y0) to (x1,y1), clipped to the
        /// bitmap, has all three channels below 128; the tests treat that as "something was drawn
        /// here".
        /// </summary>
        private static bool HasDarkPixel(Bitmap bmp, int x0, int y0, int x1, int y1)
        {
            for (int x = x0; x < Math.Min(x1, bmp.Width); x++)
                for (int y = y0; y < Math.Min(y1, bmp.Height); y++)
                {
                    Color c = bmp.GetPixel(x, y);
                    if (c.R < 128 && c.G < 128 && c.B < 128) return true;
                }
            return false;
        }

        [Fact]
        public void CreateQueueBitmap_draws_picture_and_filled_fields_and_grows_for_wrapped_text()
        {
            string service = "{\"type\":\"printservertype\",\"fontName\":\"DejaVu Sans\",\"fontSize\":16,\"left\":10,\"top\":100}";
            using (Bitmap bmp = new QueuePrintConfig().CreateQueueBitmap("A001", "Tax", 3, "W1", "W1", "", "", Template(service), "", ""))
            {
                Assert.Equal(400, bmp.Width);
                Assert.Equal(200, bmp.Height);
                Color picture = bmp.GetPixel(20, 20);
                // (20,20) lies inside the picture's 40x40 box, so it must be strongly red with
                // little green.
                Assert.True(picture.R > 200 && picture.G < 60, "the base64 picture is drawn at its place");
                Assert.True(HasDarkPixel(bmp, 60, 10, 400, 60), "the ticket number is drawn");
                Assert.True(HasDarkPixel(bmp, 10, 100, 400, 140), "the service name is drawn");
                // The lowest field starts at top 100 with font size 16, so the band from y=150
                // down must stay empty.
                Assert.False(HasDarkPixel(bmp, 0, 150, 400, 200), "nothing below the last field");
            }

            // 120 wide letters cannot fit on a 400-pixel line, so the field wraps onto more lines
            // and the bitmap grows past the template's 200 height.
            using (Bitmap bmp = new QueuePrintConfig().CreateQueueBitmap("A001", new string('W', 120), 3, "W1", "W1", "", "", Template(service), "", ""))
            {
                Assert.True(bmp.Height > 200, "text wider than the paper wraps and grows the ticket");
            }
        }

        [Fact]
        public void CreateQueueBitmap_draws_a_picture_of_fractional_size_and_the_qr_code_from_its_address()
        {
            string png = Path.GetTempFileName();
            File.WriteAllBytes(png, Convert.FromBase64String(RedSquareBase64()));
            try
            {
                string template = "{\"width\":400,\"height\":200,\"elements\":[" +
                    "{\"type\":\"printpicture\",\"src\":\"" + RedSquareBase64() + "\",\"left\":0,\"top\":0,\"width\":40.5,\"height\":40.5}," +
                    "{\"type\":\"orcode\",\"left\":100,\"top\":100,\"width\":50,\"height\":50}]}";
                // The QR address is the file URI of the red PNG, so the 50x50 "orcode" box at
                // (100,100) is filled from that image; (125,125) is its centre.
                using (Bitmap bmp = new QueuePrintConfig().CreateQueueBitmap("A001", "Tax", 3, "W1", "W1", "", "", template, new Uri(png).AbsoluteUri, ""))
                {
                    Assert.True(bmp.GetPixel(20, 20).R > 200 && bmp.GetPixel(20, 20).G < 60, "the picture is drawn at its fractional size");
                    Assert.True(bmp.GetPixel(125, 125).R > 200 && bmp.GetPixel(125, 125).G < 60, "the QR code image is drawn from its address");
                }
            }
            finally
            {
                File.Delete(png);
            }
        }

        [Fact]
        public void CreateQueueBitmap_of_an_empty_or_broken_template_gives_null()
        {
            var config = new QueuePrintConfig();
            // An empty template and text that is not valid JSON both give null instead of a
            // bitmap.
            Assert.Null(config.CreateQueueBitmap("A001", "Tax", 3, "W1", "W1", "", "", "", "", ""));
            Assert.Null(config.CreateQueueBitmap("A001", "Tax", 3, "W1", "W1", "", "", "<element", "", ""));
            Assert.False(config.IsPrintText(""));
        }

        /// <summary>
        /// Each row gives a printer type, a raw status and the expected message. An unknown code
        /// such as 5 gives STAT_UNKNOWN for TxPrinter but an empty string for MT532Printer.
        /// </summary>
        [Theory]
        [InlineData(typeof(TxPrinter), 0x18, "STAT_NOERROR")]
        [InlineData(typeof(TxPrinter), 0x30, "STAT_PAPEROUT")]
        [InlineData(typeof(TxPrinter), 0x90, "STAT_CONNECTIONERROR")]
        [InlineData(typeof(TxPrinter), 5, "STAT_UNKNOWN")]
        [InlineData(typeof(MT532Printer), 88, "STAT_NOERROR")]
        [InlineData(typeof(MT532Printer), 112, "STAT_PAPEROUT")]
        [InlineData(typeof(MT532Printer), 5, "")]
        [InlineData(typeof(WJPrinter), 16, "STAT_NOERROR")]
        [InlineData(typeof(WJPrinter), 56, "STAT_PAPEROUT")]
        [InlineData(typeof(CB532Printer), 16, "STAT_CONNECTIONERROR")]
        [InlineData(typeof(CB532Printer), 30, "STAT_NOERROR")]
        [InlineData(typeof(CB532Printer), 126, "STAT_PAPEROUT")]
        [InlineData(typeof(MsPrinter), 8, "STAT_NOERROR")]
        public void GetErrorMsg_maps_each_printers_status(Type printer, int status, string expected)
        {
            // GetMethod without binding flags finds only a public GetErrorMsg. MakeGenericMethod
            // closes it over the row's printer type, and the null target works because the method
            // is static.
            var method = typeof(QueuePrintConfig).GetMethod("GetErrorMsg").MakeGenericMethod(printer);
            Assert.Equal(expected, method.Invoke(null, new object[] { status }));
        }
    }
}
