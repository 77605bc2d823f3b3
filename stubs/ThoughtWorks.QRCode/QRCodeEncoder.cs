// STAND-IN for the ThoughtWorks.QRCode encoder, which no registry serves: a small working replacement with
// the members that Util/QRCodeGenerator calls, handing the encoding to the served QRCoder package. A version too
// small for the data throws (QRCoder's DataTooLongException), so the caller can try the next one.
// QRCoder picks the segment mode itself; byte mode (the one requested here) reads back the same text.
using System;
using System.Drawing;
using System.Text;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE
        {
            BYTE,
        }

        public enum ERROR_CORRECTION
        {
            M,
        }

        public ENCODE_MODE QRCodeEncodeMode { get; set; }

        /// <summary>Pixels per module.</summary>
        public int QRCodeScale { get; set; }

        /// <summary>The symbol version, 1 to 40.</summary>
        public int QRCodeVersion { get; set; }

        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; }

        public Bitmap Encode(string content, Encoding encoding)
        {
            var level = (QRCodeGenerator.ECCLevel)Enum.Parse(typeof(QRCodeGenerator.ECCLevel), QRCodeErrorCorrect.ToString());
            bool utf8 = encoding.CodePage == Encoding.UTF8.CodePage;
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(content, level, utf8, false, QRCodeGenerator.EciMode.Default, QRCodeVersion))
            using (var code = new QRCoder.QRCode(data))
            {
                return code.GetGraphic(QRCodeScale, Color.Black, Color.White, false);
            }
        }
    }
}
