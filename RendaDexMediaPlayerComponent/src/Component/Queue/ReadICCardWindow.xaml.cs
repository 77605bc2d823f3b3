/*
 * Reads a card number from a card reader through a native library call and publishes it in a
 * static property for callers to read once the window closes. The constructor clears the number,
 * and the info button calls IC_GetInfo on slot 0 asking for tag "A". On a non-negative return,
 * TakeICCardInfo pulls the number out of the returned text, and the window closes. Because
 * ICCardNumber is static, every window shares it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace RendaDex.Media.PlayerComponent.Component.Queue
{
    /// <summary>
    /// ReadICCardWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ReadICCardWindow : Window
    {
        /// <summary>
        /// The StringBuilder is marshalled as a writable character buffer, so its capacity, set by
        /// the caller, bounds the text the library can return.
        /// </summary>
        [DllImport(@"ccid_lib.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int IC_GetInfo(Byte slot, string taglist, System.Text.StringBuilder tlvInfo, String aid, Byte[] poweron_slot);


        public ReadICCardWindow()
        {
            InitializeComponent();
            // The number is static, so it is cleared here; otherwise a value read by an earlier
            // window would still be visible.
            ICCardNumber = string.Empty;
        }

        private void Log(string s, params string[] p)
        {
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void GetInfo_Click(object sender, RoutedEventArgs e)
        {
            int retval = 0;
            System.Text.StringBuilder tlvInfo = new System.Text.StringBuilder(1024);
            Byte[] poweron_slot = new Byte[1024];
            
            string tags = "A";
            try
            {
                // A negative return counts as a failed read. The window then stays open and the
                // number is left empty.
                retval = IC_GetInfo(0, tags, tlvInfo, null, poweron_slot);
                if (retval < 0)
                {
                    Log("没有读到卡号", retval.ToString());
                    ICCardNumber = string.Empty;
                }
                else
                {
                    ICCardNumber = TakeICCardInfo(tags[0], tlvInfo.ToString());
                    Close();
                }
            }
            catch (Exception)
            {
                // Any exception, including one thrown by the Substring calls in TakeICCardInfo,
                // leaves the window open and ICCardNumber unchanged.
                Log("没有读到卡号");
            }
        }

        //从刷卡信息字符串中解析出资金卡号
        private string TakeICCardInfo(char tag, string s)
        {
            //判断tag数据是否在A-L范围内，不在范围内会报异常
            if (tag < 65 || tag > 76)
            {
                throw new ArgumentOutOfRangeException("tag is invalid");
            }
            //找子字符串的位置，写入
            int strlen = s.Length;
            // The scan finds the tag character, requires a digit right after it, reads three
            // characters as a decimal length and takes that many characters. For example,
            // "A005HELLO" gives tag at 0 and length 5, so the result is "HELLO".
            int taglocate = 0;
            string icCardNumber = null;
            while (taglocate < strlen)
            {
                taglocate = s.IndexOf(tag, taglocate);
                // The tag needs three length characters after it, so a tag found in the last three
                // positions, or no tag at all, returns null.
                if (taglocate < 0 || taglocate > strlen - 4)
                {
                    return null;
                }
                else
                {
                    if (s[taglocate + 1] < 48 || s[taglocate + 1] > 57)
                    {
                        // A tag letter not followed by a digit is ordinary data, so the search
                        // resumes one character later.
                        ++taglocate;
                        continue;
                    }
                    else
                    {
                        int i = 0;
                        // If the three characters don't parse, i stays 0 and the result is an
                        // empty string rather than null.
                        int.TryParse(s.Substring(taglocate + 1, 3), out i);
                        icCardNumber = s.Substring(taglocate + 4, i);
                        break;
                    }
                }
            }

            return icCardNumber;
            
        }

        public static string ICCardNumber { get; private set; }
    }
}
