/*
 * Checks PlayerConfig.Init against the config file in the assembly folder. With the file deleted,
 * Init returns built-in defaults. With a file present, the values it names override those defaults
 * and the others keep theirs. The shipped file's text is saved first and written back in finally,
 * so other tests still see it unchanged even if an assertion fails.
 */
using System.Drawing;
using System.IO;
using RendaDex.Media.Constant;
using Xunit;

namespace RendaDex.Media.Tests
{
    public class PlayerConfigTests
    {
        [Fact]
        public void Init_gives_the_defaults_without_the_file_and_the_file_values_over_them()
        {
            string path = Path.Combine(FileHelper.AssemblyFolder, PlayerConfig.FileName);
            string shipped = File.ReadAllText(path);
            try
            {
                File.Delete(path);
                PlayerConfig cfg = PlayerConfig.Init();
                Assert.Equal(Rectangle.Empty, cfg.R);
                Assert.Equal(1024, cfg.LogSize);
                Assert.Equal(BrowserCore.IE, cfg.Core);
                Assert.Equal(6106, cfg.zxPort);
                Assert.False(cfg.CanPlaycontinue);

                File.WriteAllText(path, "<PlayerConfig><R X='10' Y='20' Width='1920' Height='1080'/><LogSize>64</LogSize>"
                    + "<IsDebug>true</IsDebug><PlayerMode>2</PlayerMode><Core>chrome</Core><zxPort> 7000 </zxPort></PlayerConfig>");
                cfg = PlayerConfig.Init();
                Assert.Equal(new Rectangle(10, 20, 1920, 1080), cfg.R);
                Assert.Equal(64, cfg.LogSize);
                Assert.True(cfg.IsDebug);
                Assert.Equal(2, (int)cfg.PlayerMode);
                Assert.Equal(BrowserCore.Chrome, cfg.Core);
                Assert.Equal(7000, cfg.zxPort);
                // The file names no throughScreenPort, so it keeps its default.
                Assert.Equal(6105, cfg.throughScreenPort);
            }
            finally
            {
                File.WriteAllText(path, shipped);
            }
        }
    }
}
