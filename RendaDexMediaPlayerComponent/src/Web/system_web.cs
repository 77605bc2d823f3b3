/*
 * Registry helpers that prepare the embedded Internet Explorer browser. tryRegIE11 reads the
 * installed IE major version from HKLM and, only for version 11, writes 11000 for Player.exe under
 * FEATURE_BROWSER_EMULATION in both HKCU and HKLM. tryAddTrustSite and tryDeleteTrustSite split a
 * URL into scheme and host and add or remove a DWORD 2 entry under the scheme name in the current
 * user's ZoneMap. They use Ranges for numeric dotted hosts and Domains otherwise. All public
 * methods log or swallow errors instead of throwing.
 */
using Microsoft.Win32;
using RendaDex.Media.Constant;
using System;
using System.Collections.Generic;

namespace RendaDex.Media.PlayerComponent.Web
{
    public static class system_web
    {
        public enum IEVersion
        {
            None = 0,
            IE7 = 1,
            IE8 = 2,
            IE9 = 3,
            IE11 = 4,
        }
        private static IEVersion GetIEVersion()
        {
            // On 64-bit systems both lookups below read svcVersion; elsewhere svcVersion is tried
            // first and Version is the fallback.
            string version = "";
            if (Environment.Is64BitOperatingSystem)
            {
                version = "svcVersion";
            }
            else
            {
                version = "Version";
            }
            RegistryKey ekey = Registry.LocalMachine;
            try
            {
                // The opened subkey replaces the LocalMachine reference so the finally block
                // closes it; if the key is missing, GetValue on null throws and the catch returns
                // None.
                ekey = ekey.OpenSubKey(@"software\Microsoft\Internet Explorer");
                var value = ekey.GetValue("svcVersion") ?? ekey.GetValue(version);
                if (value == null)
                {
                    return IEVersion.None;
                }

                // Example: a value of 11.0.9600 splits to major 11 and maps to IE11; majors other
                // than 7, 8, 9 and 11, including 10, give None.
                var items = value.ToString().Split('.');
                if (items.Length == 0)
                {
                    return IEVersion.None;
                }

                int major = 0;
                if (!int.TryParse(items[0], out major))
                {
                    return IEVersion.None;
                }

                if (major == 7)
                {
                    return IEVersion.IE7;
                }
                if (major == 8)
                {
                    return IEVersion.IE8;
                }
                if (major == 9)
                {
                    return IEVersion.IE9;
                }
                if (major == 11)
                {
                    return IEVersion.IE11;
                }
                return IEVersion.None;
            }
            catch
            {
                return IEVersion.None;
            }
            finally
            {
                if (ekey != null)
                {
                    ekey.Close();
                }
            }

        }

        public static void tryRegIE11()
        {

            var ver = GetIEVersion();
            if (ver != IEVersion.IE11)
            {
                //未安装IE11
                NTrace.LogAppMessage("Player", "未安装IE11");
                return;
            }
            try
            {
                // Both hives share one try, so a failure while writing HKCU skips the HKLM write.
                CheckReg(Registry.CurrentUser);
                CheckReg(Registry.LocalMachine);
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Player", ex);
            }
        }

        private static void CheckReg(RegistryKey mainKey)
        {

            string regPath = @"SOFTWARE\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION";
            // CreateSubKey opens the key if present or creates it, so the path need not exist
            // beforehand.
            RegistryKey rk = mainKey.CreateSubKey(regPath);

            if (rk == null)
            {
                return;
            }
            try
            {

                var val = rk.GetValue("Player.exe");

                // Writes only when the value is missing or differs, so repeated calls leave an
                // existing 11000 alone; a non-numeric stored value makes Convert throw, which
                // tryRegIE11 logs.
                if (!(val != null && Convert.ToInt32(val) == 11000))
                {
                    val = 11000;
                    rk.SetValue("Player.exe", val);
                }
            }
            finally
            {
                rk.Close();
                rk.Dispose();
            }

        }


        #region

        public static void tryAddTrustSite(string url)
        {

            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    return;
                }
                var items = url.Split('/');
                if (items.Length < 3)
                {
                    return;
                }
                var protocol = items[0].Substring(0, items[0].Length - 1);
                var server = items[2].Split(':')[0];
                if (string.IsNullOrEmpty(server))
                {
                    return;
                }

                var mainkey = Registry.CurrentUser;
                // Hosts made only of digit groups go to Ranges, matched by the address in a :Range
                // value; anything else goes to Domains, keyed by name.
                if (isIP(server))
                {
                    string path = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Ranges";
                    var ranges = mainkey.OpenSubKey(path, true);
                    //已有该Range
                    bool hasRange = false;
                    //全部RangeId
                    var rangeIds = new List<string>();
                    var subkeys = ranges.GetSubKeyNames();
                    foreach (var rangeId in subkeys)
                    {
                        // Only subkeys whose names contain Range are considered; their suffixes
                        // are collected so a free number can be chosen for a new range.
                        if (string.IsNullOrEmpty(rangeId) || !rangeId.Contains("Range"))
                        {
                            continue;
                        }
                        rangeIds.Add(rangeId.Substring("Range".Length));
                        var range = ranges.OpenSubKey(rangeId, true);
                        // A matching range gets the scheme value added when missing; if it is
                        // already set, the method returns at once.
                        if (range != null && range.GetValue(":Range").Equals(server))
                        {
                            hasRange = true;
                            if (range.GetValue(protocol) == null)
                                range.SetValue(protocol, 2, RegistryValueKind.DWord);
                            else
                                return;
                        }
                    }
                    if (!hasRange)
                    {
                        // Example: existing Range1, Range2 and Range4 give the new key Range3.
                        var newRange = ranges.CreateSubKey("Range" + findMinNumber(rangeIds));
                        newRange.SetValue(":Range", server, RegistryValueKind.String);
                        newRange.SetValue(protocol, 2, RegistryValueKind.DWord);
                    }


                }
                else
                {
                    string path =
                        @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains";
                    var domains = mainkey.OpenSubKey(path, true);

                    var names = server.Split(new char[] { '.' }, 2);
                    string name0 = names[0];
                    string name1 = names[1];
                    var subDomain = domains.OpenSubKey(name1, true);

                    if (subDomain == null)
                    {
                        subDomain = domains.CreateSubKey(name1);
                        subDomain.CreateSubKey(name0).SetValue(protocol, 2, RegistryValueKind.DWord);
                    }
                    else
                    {
                        // An existing host subkey is left as it is, even if it has no value for
                        // this scheme.
                        if (subDomain.OpenSubKey(name0, true) == null)
                        {
                            subDomain.CreateSubKey(name0).SetValue(protocol, 2, RegistryValueKind.DWord);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Player", ex);
            }
        }

        public static void tryDeleteTrustSite(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    return;
                }
                var items = url.Split('/');
                if (items.Length < 3)
                {
                    return;
                }
                var protocol = items[0].Substring(0, items[0].Length - 1);
                var server = items[2].Split(':')[0];

                var mainkey = Registry.CurrentUser;
                if (isIP(server))
                {
                    string path = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Ranges";
                    var ranges = mainkey.OpenSubKey(path, true);
                    foreach (var rangeId in ranges.GetSubKeyNames())
                    {
                        var range = ranges.OpenSubKey(rangeId, true);
                        if (range != null && range.GetValue(":Range").Equals(server))
                        {
                            if (range.GetValue(protocol) != null)
                            {
                                range.DeleteValue(protocol);
                            }

                            // After the scheme value is removed, a range left with exactly one
                            // value is deleted as a whole.
                            if (range.GetValueNames().Length == 1)
                            {
                                ranges.DeleteSubKey(rangeId);
                            }

                        }
                    }
                }
                else
                {
                    string path =
                        @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains";
                    var domains = mainkey.OpenSubKey(path, true);

                    var names = server.Split(new char[] { '.' }, 2);
                    string name0 = names[0];
                    string name1 = names[1];
                    var subDomain = domains.OpenSubKey(name1, true);

                    if (subDomain == null)
                    {
                        return;
                    }
                    // The host subkey is removed, and the domain key too once it has no subkeys
                    // left.
                    if (subDomain.OpenSubKey(name0, true) != null)
                    {
                        subDomain.DeleteSubKey(name0);
                    }
                    if (subDomain.GetSubKeyNames().Length == 0)
                    {
                        domains.DeleteSubKey(name1);
                    }
                }
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Player", ex);
            }
        }


        #endregion

        #region
        private static bool isNumber(string value)
        {
            int asiicNum = 0;
            foreach (var ch in value)
            {
                asiicNum = ch;
                // 0x30 to 0x39 are the ASCII digits 0 to 9; an empty string passes because the
                // loop never runs.
                if (!(asiicNum >= 0x30 && asiicNum <= 0x39))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool isIP(string url)
        {
            var items = url.Split('.');
            foreach (var item in items)
            {
                if (!isNumber(item))
                {
                    return false;
                }
            }

            return true;
        }

        private static string findMinNumber(List<string> numbers)
        {
            // Returns the smallest number from 1 to Count that is not in the list, or Count+1 when
            // all are taken: ["1","2"] gives "3".
            for (int i = 1; i <= numbers.Count; i++)
            {
                if (numbers.IndexOf(i.ToString()) == -1)
                {
                    return i.ToString();
                }
            }
            return (numbers.Count + 1).ToString();
        }

        #endregion
    }

}
