using System.IO;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// The note VideoPlayer.exe leaves when its window was closed: vcm_{id}.msg in the program folder,
    /// per id it was started with.
    /// </summary>
    public static class VideoClosedMsg
    {
        /// <summary>Removes the note of <paramref name="appId"/> left by an earlier run, so it is not taken for a new one.</summary>
        public static bool tryClearMSG(string appId)
        {
            return FileHelper.TryDeleteFile(Path.Combine(FileHelper.AssemblyFolder, "vcm_" + appId + ".msg"));
        }
    }
}
