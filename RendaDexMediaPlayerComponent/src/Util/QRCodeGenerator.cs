/*
 * Encodes a string as UTF-8 bytes into a QR code bitmap with the ThoughtWorks encoder, raising the
 * QR version until the data fits.
 */
using RendaDex.Media.Constant;
using System;
using System.Drawing;
using System.Text;

namespace RendaDex.Media.PlayerComponent.Util
{
    public  class QRCodeGenerator
    {
        /// <summary>
        /// 仅仅是生成二位码
        /// </summary>
        /// <param name="code"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Bitmap CreateQRCode(String code, int size)
        {
            var encoder = new ThoughtWorks.QRCode.Codec.QRCodeEncoder();
            encoder.QRCodeEncodeMode = ThoughtWorks.QRCode.Codec.QRCodeEncoder.ENCODE_MODE.BYTE;
            encoder.QRCodeScale = 10;
            // Encoding starts at version 5 with error correction level M. Each failed Encode
            // raises the version by one, which allows up to 36 attempts, versions 5 through 40.
            encoder.QRCodeVersion = 5;
            encoder.QRCodeErrorCorrect = ThoughtWorks.QRCode.Codec.QRCodeEncoder.ERROR_CORRECTION.M;
            Bitmap qrCodeImg;
            while (true)
            {
                try
                {
                    //编码生成二维码
                    qrCodeImg = encoder.Encode(code, Encoding.UTF8);
                    break;
                }
                catch
                {
                    if (encoder.QRCodeVersion < 40)
                    {
                        encoder.QRCodeVersion++;
                        continue;
                    }
                    else
                    {
                        // If version 40 also fails, a blank 100 x 100 bitmap is returned instead
                        // of throwing.
                        qrCodeImg = new Bitmap(100, 100);
                        break;
                    }
                }
            }
            return qrCodeImg;
        }
    }
}
