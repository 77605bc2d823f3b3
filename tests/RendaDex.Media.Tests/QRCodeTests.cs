extern alias component;

using System.Drawing;
using Xunit;
using QRCodeGenerator = component::RendaDex.Media.PlayerComponent.Util.QRCodeGenerator;

namespace RendaDex.Media.Tests
{
    public class QRCodeTests
    {
        private static bool Dark(Bitmap bmp, int x, int y)
        {
            return bmp.GetPixel(x, y).GetBrightness() < 0.5f;
        }

        [Fact]
        public void A_short_address_gives_a_version_5_code_of_ten_pixel_modules_and_a_long_one_the_next_version_that_holds_it()
        {
            // The QR players encode "url?deviceId=..&contentId=..".
            using (Bitmap bmp = QRCodeGenerator.CreateQRCode("http://localhost/wx?deviceId=T001&contentId=7", 12))
            {
                // Version 5: 17 + 4 * 5 = 37 modules a side.
                Assert.Equal(370, bmp.Width);
                Assert.Equal(370, bmp.Height);
                // The finder pattern in the corner: dark ring, light ring, dark centre, light separator.
                Assert.True(Dark(bmp, 5, 5));
                Assert.False(Dark(bmp, 15, 15));
                Assert.True(Dark(bmp, 35, 35));
                Assert.False(Dark(bmp, 75, 75));
            }

            // 200 bytes don't fit version 9 at level M (180) but fit version 10 (213): 57 modules.
            using (Bitmap bmp = QRCodeGenerator.CreateQRCode("http://localhost/wx?deviceId=T001&contentId=" + new string('a', 156), 12))
            {
                Assert.Equal(570, bmp.Width);
                Assert.Equal(570, bmp.Height);
            }

            // Too long for version 40: a blank 100 x 100 bitmap.
            using (Bitmap bmp = QRCodeGenerator.CreateQRCode(new string('a', 3000), 12))
            {
                Assert.Equal(new Size(100, 100), bmp.Size);
            }
        }
    }
}
