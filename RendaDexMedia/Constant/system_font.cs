using System;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// Installs a font file that ships with the program, so that WPF and GDI find it by its family name.
    /// </summary>
    public static class system_font
    {
        private const int WM_FONTCHANGE = 0x001D;
        private static readonly IntPtr HWND_BROADCAST = (IntPtr)0xFFFF;

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern int AddFontResource(string fileName);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// True when <paramref name="familyName"/> is installed already or has been installed from
        /// <paramref name="fontFile"/>: copied to the Windows font folder, registered as a TrueType font
        /// and announced to the running programs. False (logged) when that fails, e.g. without the rights.
        /// </summary>
        public static bool tryInstallFont(string fontFile, string familyName)
        {
            try
            {
                using (var installed = new InstalledFontCollection())
                {
                    if (installed.Families.Any(f => string.Equals(f.Name, familyName, StringComparison.OrdinalIgnoreCase)))
                    {
                        return true;
                    }
                }
                string fileName = Path.GetFileName(fontFile);
                string target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), fileName);
                if (!File.Exists(target))
                {
                    File.Copy(fontFile, target);
                }
                using (RegistryKey fonts = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts", true))
                {
                    fonts.SetValue(familyName + " (TrueType)", fileName);
                }
                AddFontResource(target);
                PostMessage(HWND_BROADCAST, WM_FONTCHANGE, IntPtr.Zero, IntPtr.Zero);
                return true;
            }
            catch (Exception ex)
            {
                NTrace.LogError(ex);
                return false;
            }
        }
    }
}
