// STAND-IN for the ArcSoft face engine and its wrapper (a device SDK), which can't be had: the engine
// is never initialized, finds no face in any picture and matches no feature. Each call that reports a
// result code reports ArcSoftEngine.EngineMissing.
using System.Drawing;
using FaceRecognition.ArcSoft.Models;

namespace FaceRecognition.ArcSoft
{
    public class ArcSoftEngine
    {
        /// <summary>The result code of every call: the engine is not there.</summary>
        public const int EngineMissing = -1;

        /// <param name="maxFaces">the most faces to find in one picture</param>
        /// <param name="combinedMask">the FaceEngineMask functions to load</param>
        public ArcSoftEngine(ASF_DetectMode mode, ArcSoftFace_OrientCode orient, int scale, int maxFaces, int combinedMask, ASF_CompareModel compareModel)
        {
            CompareModel = compareModel;
        }

        public ASF_CompareModel CompareModel { get; set; }

        public bool IsInitialized
        {
            get { return false; }
        }

        /// <param name="option1">a caller's flag, not used here</param>
        /// <param name="option2">a caller's flag, not used here</param>
        /// <returns>the largest face with its feature, or null when none is found</returns>
        public FaceInfo DetectAndTakeFaceFeature(Bitmap image, out int result, bool option1, bool option2)
        {
            result = EngineMissing;
            return null;
        }

        /// <param name="mask">the FaceEngineMask functions to run</param>
        /// <param name="option">the caller's flag, not used here</param>
        /// <returns>the faces found, or null when none is found</returns>
        public FaceInfo DetectFace(Bitmap image, out int result, int mask, bool option)
        {
            result = EngineMissing;
            return null;
        }

        /// <returns>the feature of one face, or null</returns>
        public byte[] TakeFaceFeature(Rectangle rect, int orient, Bitmap image)
        {
            return null;
        }

        /// <param name="other">a stored feature: byte[] or its JSON form</param>
        /// <returns>whether the two features could be compared</returns>
        public bool FeatureCompare(byte[] feature, object other, out float similarity)
        {
            similarity = 0;
            return false;
        }

        public void UninitialEngine()
        {
        }
    }
}
