// STAND-IN for the ArcSoft face engine's wrapper (a device SDK), which can't be had: its helpers that
// FaceRecognition.xaml.cs calls.
using System.Drawing;

namespace FaceRecognition.ArcSoft.Utils
{
    public static class MERRInfo
    {
        /// <returns>the text of a result code</returns>
        public static string Info(int code)
        {
            return code == ArcSoftEngine.EngineMissing ? "the face engine is not installed" : "face engine result " + code;
        }
    }

    public static class ImageUtil
    {
        /// <returns>a new picture in the size the engine takes: here a plain copy</returns>
        public static Bitmap ScaleImage(Bitmap image)
        {
            return new Bitmap(image);
        }
    }
}
