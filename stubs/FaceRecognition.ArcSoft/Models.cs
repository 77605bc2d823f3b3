// STAND-IN for the ArcSoft face engine's wrapper (a device SDK), which can't be had: the face result
// and the option enums that FaceRecognition.xaml.cs names. The engine stand-in never returns a face.
using System;
using System.Drawing;

namespace FaceRecognition.ArcSoft.Models
{
    public enum ASF_DetectMode
    {
        ASF_DETECT_MODE_IMAGE,
    }

    public enum ArcSoftFace_OrientCode
    {
        ASF_OC_0,
    }

    [Flags]
    public enum FaceEngineMask
    {
        ASF_FACE_DETECT = 1,
        ASF_FACERECOGNITION = 2,
        ASF_AGE = 4,
        ASF_GENDER = 8,
        ASF_LIVENESS = 16,
        ASF_IR_LIVENESS = 32,
    }

    public enum ASF_CompareModel
    {
        ASF_LIFE_PHOTO = 1,
        /// <summary>Against the photo of an ID card (ReadCardWindow's CompareModel 2).</summary>
        ASF_ID_PHOTO = 2,
    }

    /// <summary>The faces found in one picture; the largest is Rect[MaxRECTIndex].</summary>
    public class FaceInfo : IDisposable
    {
        /// <summary>The feature of the largest face, or null when it was not taken.</summary>
        public byte[] Feature;
        /// <summary>Not 0 when the face is live.</summary>
        public int Liveness;
        public int Left;
        public int Top;
        public int Width;
        public int Height;
        /// <summary>0 male, 1 female, else unknown.</summary>
        public int Sex;
        public Rectangle[] Rect;
        public int MaxRECTIndex;
        public int Orient;
        public Bitmap Image;

        public void Dispose()
        {
        }
    }
}
