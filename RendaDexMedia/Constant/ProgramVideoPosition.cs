using System;
using System.Collections.Generic;
using System.IO;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// Where VideoPlayer.exe stopped, so that a video program can continue there
    /// (PlayerConfig.CanPlaycontinue). VideoPlayer.exe keeps it per id (the id it was started with) in
    /// pvp_{id}.vp in the program folder, as the XmlSerializer text of this class.
    /// </summary>
    public class ProgramVideoPosition
    {
        /// <summary>One entry per video; its ItemID is the video file.</summary>
        public List<VideoPosition> VideoPositions { get; set; } = new List<VideoPosition>();

        /// <summary>The saved positions of <paramref name="id"/>, or null when there are none or they can't be read.</summary>
        public static ProgramVideoPosition TryGetProgramVideoPosition(string id)
        {
            string path = GetPath(id);
            if (!File.Exists(path))
            {
                return null;
            }
            try
            {
                return XmlHelper.FromOuterXml<ProgramVideoPosition>(File.ReadAllText(path));
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
            {
                NTrace.LogError(ex);
                return null;
            }
        }

        /// <summary>Forgets the saved positions of <paramref name="id"/>.</summary>
        public static void Delete(string id)
        {
            FileHelper.TryDeleteFile(GetPath(id));
        }

        private static string GetPath(string id)
        {
            return Path.Combine(FileHelper.AssemblyFolder, "pvp_" + id + ".vp");
        }
    }

    /// <summary>A video of a <see cref="ProgramVideoPosition"/>.</summary>
    public class VideoPosition
    {
        public string ItemID { get; set; }
    }
}
