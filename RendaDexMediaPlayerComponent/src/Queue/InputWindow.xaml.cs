/*
 * Validates the identity number or passport number and the mobile phone number that a user types
 * into a touch-screen input dialog, and returns them to the caller. Typed or on-screen keypad
 * input passes through key and text filters into the TextBoxes bound to a ValidateViewModel. When
 * Next is pressed, the view model's IDataErrorInfo indexer runs the CustomValidation rules in
 * ValidationRules, and the identity rules call IdentityCardNumberValidate for birthday and
 * check-digit tests. A DispatcherTimer closes the dialog after a period with no input, and
 * CloseWindow sets DialogResult only when the window is shown modally.
 */
namespace RendaDex.Media.PlayerComponent.Queue
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using System.Windows.Forms;
    using System.Diagnostics;

    /// <summary>
    /// InputWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InputWindow : Window
    {
        /// <summary>
        /// Fires every 120 seconds and closes the window unless isUsing was set since the previous
        /// tick.
        /// </summary>
        DispatcherTimer timer;
        /// <summary>
        /// Set by every mouse, touch, key and text event and cleared on each timer tick, so the
        /// window closes after 120 to 240 seconds without input.
        /// </summary>
        private bool isUsing;
        public const Int32 WM_CHAR = 0x0100;
        const int WM_SYSCOMMAND = 0x112;
        const int SC_CLOSE = 0xF060;
        const Int32 WM_SHOWWINDOW = 0x00000018;
        /// <summary>
        /// 模仿指纹识别的小键盘命令
        /// 当quniform的面板中的按钮按下时发送的命令
        /// </summary>
        public static RoutedUICommand NumberClick = new RoutedUICommand();
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool SendMessage(IntPtr hWnd, Int32 Msg, Int32 wParam, Int32 lParam);    //传送数据，直到处理完成

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool PostMessage(IntPtr hWnd, Int32 Msg, Int32 wParam, Int32 lParam);  //只传送数据，不等待处理完成

        [DllImport("user32.dll", EntryPoint = "PostMessageA", SetLastError = true)]
        public static extern int PostMessage(IntPtr hWnd, int Msg, Keys wParam, int lParam);  //只传送数据，不等待处理完成

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndlnsertAfter, int X, int Y, int cx, int cy, uint Flags
            );

        #region prop

        public ValidateViewModel ValidVM
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the upper-cased number only when it passes the passport-or-identity rule,
        /// otherwise null, so a lowercase trailing x or passport letter comes back upper-case.
        /// </summary>
        public string IDCardNumber
        {
            get
            {
                if (ValidateIdentityOrPassport() == false)
                    return null;
                return ValidVM.Number.ToUpper();
            }

            private set
            {
                ValidVM.Number = value;
            }
        }

        /// <summary>
        /// Returns the phone number only when it passes CheckPhoneNumber, otherwise null.
        /// </summary>
        public string PhoneNumber
        {
            get
            {
                if (ValidationRules.CheckPhoneNumberEx(ValidVM.PhoneNum) == false)
                    return null;
                return ValidVM.PhoneNum;
            }

            private set
            {
                ValidVM.PhoneNum = value;
            }
        }

        #endregion

        #region ctor

        /// <summary>
        /// Creates the view model before anything binds to it, then starts the inactivity timer;
        /// the other constructors chain here first so ValidVM exists when they assign values.
        /// </summary>
        public InputWindow()
        {
            InitializeComponent();
            ValidVM = new ValidateViewModel();
            this.DataContext = ValidVM;
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(120);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        /// <summary>
        /// Each flag makes its TextBox enabled and visible; next_Click validates only the enabled
        /// fields.
        /// </summary>
        public InputWindow(bool vidcard = true, bool vphone = true , bool vface=false):this()
        {
            if (vidcard)
            {
                idinput.IsEnabled = true;
                idinput.Visibility = System.Windows.Visibility.Visible;
            }
            if (vphone)
            {
                phoneinput.IsEnabled = true;
                phoneinput.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// A non-empty supplied value is written into the view model and its box is made read-only,
        /// so the user can still see and submit it but not edit it.
        /// </summary>
        public InputWindow(string idnum,string phonenum, bool vidcard = true, bool vphone = true, bool vface = false) : this()
        {
            if (vidcard)
            {
                idinput.IsEnabled = true;
                idinput.Visibility = System.Windows.Visibility.Visible;
                if(string.IsNullOrEmpty(idnum)==false)
                {
                    ValidVM.Number = idnum;
                    idinput.IsReadOnly = true;
                }
            }
            if (vphone)
            {
                phoneinput.IsEnabled = true;
                phoneinput.Visibility = System.Windows.Visibility.Visible;
                if (string.IsNullOrEmpty(phonenum) == false)
                {
                    ValidVM.PhoneNum = phonenum;
                    phoneinput.IsReadOnly = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// The timer is stopped and unhooked first so a pending tick cannot close the window a
        /// second time; DialogResult is set only inside a modal loop and only once, since WPF
        /// throws when DialogResult is set on a window that was not shown as a dialog.
        /// </summary>
        void CloseWindow(bool dialogResult = false)
        {
            timer.Stop();
            timer.Tick -= Timer_Tick;
            if (System.Windows.Interop.ComponentDispatcher.IsThreadModal && DialogResult.HasValue == false)
            {
                DialogResult = dialogResult;
            }
            Close();
        }

        private bool ValidateIdentityOrPassport()
        {
            if (ValidationRules.CheckPassportOrIdentity(ValidVM.Number) == ValidationResult.Success)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives keyboard focus to the first visible TextBox in the grid's child order, so when the
        /// ID box is hidden the phone box gets focus.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (UIElement item in grid.Children)
            {
                if (item is System.Windows.Controls.TextBox && item.Visibility == System.Windows.Visibility.Visible)
                {
                    System.Windows.Input.Keyboard.Focus(item);
                    break;
                }
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            isUsing = true;
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            isUsing = true;
        }

        private void Window_TouchDown(object sender, TouchEventArgs e)
        {
            isUsing = true;
        }

        private void idinput_MouseDown(object sender, MouseButtonEventArgs e)
        {
            uniform.Visibility = System.Windows.Visibility.Visible;
        }

        private void hide_Click(object sender, RoutedEventArgs e)
        {
            uniform.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Cancels the whole text chunk if any character is not an ASCII letter or digit; setting
        /// Handled keeps the text out of the TextBox.
        /// </summary>
        private void input_PreviewTextInput2(object sender, TextCompositionEventArgs e)
        {
            isUsing = true;
            string text = e.Text;
            foreach (var ch in text)
            {
                if (!((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9')))
                {
                    e.Handled = true;
                    return;
                }
            }

        }

        /// <summary>
        /// Space is blocked here on key-down, separately from the text-input filters.
        /// </summary>
        private void input_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            isUsing = true;
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Lets through only text that parses as a short, which for single keystrokes means digits;
        /// letters and a lone sign are rejected.
        /// </summary>
        private void input_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            isUsing = true;
            short digit;
            if (short.TryParse(e.Text, out digit) == false)
            {
                e.Handled = true;
            }
        }

        private void back_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        /// <summary>
        /// Asks the view model indexer for each enabled field's error; the ID error ends with a
        /// newline so that a phone error lands on its own line in the popup. Example: both fields
        /// invalid gives two lines and keeps the window open; no errors closes with DialogResult
        /// true.
        /// </summary>
        private void next_Click(object sender, RoutedEventArgs e)
        {
            bool hasError = false;
            StringBuilder builder = new StringBuilder();
            if (idinput.IsEnabled == true)
            {
                string error = ValidVM["Number"];
                if (string.IsNullOrEmpty(error) == false)
                {
                    hasError = true;
                    builder.AppendLine(error);
                    popuptxt.Text = builder.ToString();
                }
            }
            if (phoneinput.IsEnabled == true)
            {
                string error = ValidVM["PhoneNum"];
                if (string.IsNullOrEmpty(error) == false)
                {
                    hasError = true;
                    builder.Append(error);
                    popuptxt.Text = builder.ToString();
                }
            }
            if (hasError)
            {
                popup.IsOpen = true;
            }
            else
                CloseWindow(true);
        }

        /// <summary>
        /// Clears whichever TextBox currently has keyboard focus; nothing happens when focus is on
        /// another element.
        /// </summary>
        private void clearBtn_Click(object sender, RoutedEventArgs e)
        { 
            System.Windows.Controls.TextBox tb = Keyboard.FocusedElement as System.Windows.Controls.TextBox;
            if (tb != null)
                tb.Text = "";
        }


        private void Timer_Tick(object sender, EventArgs e)
        {
            if (!isUsing)
                CloseWindow();
            isUsing = false;
        }

        /// <summary>
        /// Turns the command parameter into a single character, reinterprets its code as a Keys
        /// value (for '0' to '9' the codes equal Keys.D0 to D9), and posts it to this window's
        /// handle with the WM_CHAR value defined above, so the focused box receives it like typed
        /// input and goes through the same filters.
        /// </summary>
        private void NumberClick_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //模拟windows指纹登录的小键盘
            char num = Convert.ToChar(e.Parameter);
            HwndSource aHwndSource = PresentationSource.FromVisual(this) as HwndSource;
            Int32 numInt32 = num;
            System.Windows.Forms.Keys key = (System.Windows.Forms.Keys)Enum.ToObject(typeof(System.Windows.Forms.Keys), numInt32);
            PostMessage(aHwndSource.Handle, WM_CHAR, key, 1);
        }

        private void BackspaceCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The sender must be a Visual hosted in an HwndSource; the Back key value is posted to
            // that window handle.
            PostMessage(((System.Windows.Interop.HwndSource)System.Windows.PresentationSource.FromVisual(sender as System.Windows.Media.Visual)).Handle, WM_CHAR, System.Windows.Forms.Keys.Back, 1);
        }

        /// <summary>
        /// Uses TabTip when it exists at the fixed path, closing any open keyboard window first,
        /// and otherwise starts osk.exe.
        /// </summary>
        private void RaiseScreenKeyboard()
        {
            string kbpath = "C:\\Program Files\\Common Files\\microsoft shared\\ink\\TabTip.exe";
            System.IO.FileInfo keyboardFile = new System.IO.FileInfo(kbpath);
            if (keyboardFile.Exists)
            {
                HideScreenKeyboard();
                Process.Start(kbpath);
            }
            else
                Process.Start("osk.exe");
        }

        /// <summary>
        /// Looks up the TabTip window by class name, then the osk window by title, and asks the
        /// first one found to close through a system close command.
        /// </summary>
        private void HideScreenKeyboard()
        {
            IntPtr ptr = new IntPtr(0);
            ptr = FindWindow("IPTip_Main_Window", null);
            if (IntPtr.Zero == ptr)
                ptr = FindWindow(null, "osk");
            if (IntPtr.Zero != ptr)
                PostMessage(ptr, WM_SYSCOMMAND, SC_CLOSE, 0);                

        }

        /// <summary>
        /// Polls for a process with the given name up to 200 times with 1 ms sleeps; once found,
        /// polls its main window handle up to 500 times at 30 ms, about 15 seconds, and throws if
        /// no handle appears. If the process never appears the method returns without an exception.
        /// </summary>
        private void SetWindowPosition(string processname)
        {
            int timeout = 200;
            Process kbprocess = null;
            while (timeout > 0)
            {
                Process[] pros = Process.GetProcessesByName(processname);
                timeout--;
                if (pros == null || pros.Length == 0)
                {
                    Thread.Sleep(1);
                }
                else
                {
                    kbprocess = pros[0];
                    timeout = 500;
                    IntPtr ptr = IntPtr.Zero;
                    while (timeout > 0)
                    {
                        ptr = kbprocess.MainWindowHandle;
                        if (ptr == IntPtr.Zero)
                        {
                            timeout--;
                            Thread.Sleep(30);
                        }
                        else
                        {
                            // Values derived from the primary screen; on a 1920x1080 screen x is
                            // 1920, y is 360, sx is 480 and sy is 720.
                            var x = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                            var y = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / 3;
                            var sx = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / 4;
                            var sy = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height * 2 / 3;
                            return;
                        }
                    }
                    if (ptr == System.IntPtr.Zero)
                        throw new System.Exception("启动程序超时");
                }
            }
        }
    }

    /// <summary>
    /// Holds the two input values, raises PropertyChanged on each set for binding, and reports
    /// validation errors per property through IDataErrorInfo.
    /// </summary>
    public class ValidateViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        protected string number;
        private string phoneNum;
        private string error;

        public string Name { get; set; }

        /// <summary>
        /// CustomValidation calls ValidationRules.CheckPassportOrIdentity by name with the property
        /// value when the indexer validates Number.
        /// </summary>
        [CustomValidation(typeof(Media.PlayerComponent.Queue.ValidationRules), "CheckPassportOrIdentity")]
        public virtual string Number
        {
            get
            {
                return number;
            }

            set
            {
                number = value;
                OnPropertyChange("Number");
            }
        }

        [CustomValidation(typeof(Media.PlayerComponent.Queue.ValidationRules), "CheckPhoneNumber")]
        public string PhoneNum
        {
            get
            {
                return phoneNum;
            }

            set
            {
                phoneNum = value;
                OnPropertyChange("PhoneNum");
            }
        }

        public string Error
        {
            get { return error; }
            set
            {
                error = value;
                OnPropertyChange("Error");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region IDataErrorInfo member

        /// <summary>
        /// Looks up the property by name through reflection, so columnName must be a public
        /// property of this class, and runs its validation attributes; messages are joined with
        /// newlines and an empty string means valid. Name has no attributes, so it always yields an
        /// empty string.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                ValidationContext context = new ValidationContext(this, null, null) { MemberName = columnName };
                List<ValidationResult> results = new List<ValidationResult>();
                Validator.TryValidateProperty(
                    this.GetType().GetProperty(columnName).GetValue(this, null),
                    context,
                    results);
                if (results.Count > 0)
                {
                    return string.Join(
                        Environment.NewLine,
                        results.Select(r => r.ErrorMessage));
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        protected void OnPropertyChange(string name = null)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }

    public static class ValidationRules
    {
        /// <summary>
        /// Used only after the length check in CheckPhoneNumber, so any input that matches also has
        /// exactly 11 characters.
        /// </summary>
        public const string MobilePhoneRegex = @"^(?:\+?86)?1(?:3\d{3}|5[^4\D]\d{2}|8\d{3}|7(?:[235-8]\d{2}|4(?:0\d|1[0-2]|9\d))|9[0-35-9]\d{2}|66\d{2})\d{6}$";

        public static bool CheckPhoneNumberEx(string s)
        {
            if (ValidationRules.CheckPhoneNumber(s) == ValidationResult.Success)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Null, empty, any length other than 11, or a failed pattern match gives the error result;
        /// a failed Regex.Match is detected by comparing with Match.Empty.
        /// </summary>
        public static ValidationResult CheckPhoneNumber(string src)
        {
            if (string.IsNullOrEmpty(src) || src.Length != 11 || System.Text.RegularExpressions.Regex.Match(src, MobilePhoneRegex) == System.Text.RegularExpressions.Match.Empty)
            {
                return new ValidationResult("请输入正确的手机号");
            }
            return ValidationResult.Success;
        }

        public static bool CheckIdentityNumberEx(string s)
        {
            if (ValidationRules.CheckIdentityNumber(s) == ValidationResult.Success)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Dispatches on length: 18 characters get the full check including the final check digit,
        /// 17 characters get the area and birthday checks only, and any other length is rejected
        /// before either validator can throw.
        /// </summary>
        public static ValidationResult CheckIdentityNumber(string s)
        {
            if (string.IsNullOrEmpty(s) || (s.Length != 18 && s.Length != 17))
            {
                return new ValidationResult("请输入正确的二代身份证号码");
            }
            string msg;
            if (s.Length == 18)
            {
                if (IdentityCardNumberValidate.Validate18(s, out msg))
                {
                    return ValidationResult.Success;
                }
                return new ValidationResult(msg);
            }
            else
            {
                if (IdentityCardNumberValidate.Validate17(s, out msg))
                {
                    return ValidationResult.Success;
                }
                return new ValidationResult(msg);
            }
        }
        /// <summary>
        /// Only reached for input starting with an ASCII letter; any such string of nine or more
        /// characters passes, with no check on the remaining characters.
        /// </summary>
        private static ValidationResult CheckPassport(string s)
        {
            if (string.IsNullOrEmpty(s) || s.Length < 9)
            {
                return new ValidationResult("请输入正确的护照号码");
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// The first character decides the rule: an ASCII letter routes to the passport check,
        /// anything else, including a digit, to the identity check. Example: a string beginning
        /// with E is checked as a passport, a string of 18 digits as an identity number.
        /// </summary>
        public static ValidationResult CheckPassportOrIdentity(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return  new ValidationResult("身份证号码为空");
            }
            var first = s[0];
            if ((first >= 'A' && first <= 'Z') || (first >= 'a' && first <= 'z'))
            {
                return ValidationRules.CheckPassport(s);
            }
            else
                return ValidationRules.CheckIdentityNumber(s);
        }
    }

    /// <summary>
    /// 居民身份证由5部分组成
    /// 前6位是所在地的区划代码。
    /// 7-14位是出生日期，
    /// 15-17位是顺序码，
    /// 18位是由以上17位进行运算得到的效验码。
    /// </summary>
    public static class IdentityCardNumberValidate
    {
        /// <summary>
        /// Per-position multipliers read by ComputeCode; index i weights character i, so at most 18
        /// characters can be summed.
        /// </summary>
        private static readonly byte[] wi = { 7, 9, 10, 5, 8, 4, 2, 1, 6, 3, 7, 9, 10, 5, 8, 4, 2, 1 };
        /// <summary>
        /// Indexed by the weighted sum mod 11, so all 11 remainders have an entry; the value 10
        /// corresponds to a final X in Validate18.
        /// </summary>
        private static readonly byte[] ri = { 1, 0, 10, 9, 8, 7, 6, 5, 4, 3, 2 };

        /// <summary>
        /// 伪色码 18位验证码检查
        /// 用户18位  签发机关代码 
        /// dddddd yyyymmdd  xx p
        /// dddddd 为地区码   从地区代码查询表查到签发机关的地址
        /// yyyymmdd为出生年月日
        /// xx为顺序号(奇数分配给男性,偶数分配给女性)
        /// p为校验码(采用ISO 7064:1983，MOD 11-2校验码系统)
        /// </summary>
        /// <returns></returns>
        public static bool Validate18(string id, out string msg)
        {
            // Callers must pass exactly 18 characters; other lengths throw instead of returning
            // false, so CheckIdentityNumber filters the length first.
            if (id == null)
                throw new ArgumentNullException("id");
            if (id.Length != 18)
            {
                throw new System.NotSupportedException();
            }
            int code = 0;
            // The last character becomes the expected check value: X or x gives 10, a digit gives
            // its value, and any other character gives a number ComputeCode never returns, so the
            // check fails.
            char ch = id[id.Length - 1];
            if (ch == 'x' || ch == 'X')
                code = 10;
            else
                code = ch - 48;
            // Checks run in order area, birthday (characters 7 to 14 as yyyyMMdd), then check
            // digit, and the first failure supplies msg.
            if (CheckAreaCode(id.Substring(0, 6), out msg) == false)
                return false;
            if (CheckBirthday(id.Substring(6, 8), out msg) == false)
                return false;
            // ComputeCode returns int.MinValue with its own message for a non-digit, which never
            // equals code; the generic message is used only when ComputeCode left msg empty.
            if (code != ComputeCode(id.Substring(0, 17), out msg))
            {
                if (string.IsNullOrEmpty(msg))
                {
                    msg = "身份证校验不通过";
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// 17位不颜色码检查
        /// 用户17位  签发机关代码  出生年份(2位)  yymmdd  xx  p
        /// dddddd为地区码
        /// yymmdd为出生年月日
        /// xx为顺序号（奇数分配给男性，偶数分配给女性）
        /// p为检查码(采用ISO 7064:1983，MOD 11-2校验码系统)
        /// </summary>
        /// <returns></returns>
        public static bool Validate17(string id, out string msg)
        {
            // Like Validate18 but without the check digit; the birthday is still read as eight
            // characters yyyyMMdd starting at the seventh.
            if (id == null)
                throw new ArgumentNullException("id");
            if (id.Length != 17)
            {
                throw new System.NotSupportedException();
            }
            if (CheckAreaCode(id.Substring(0, 6), out msg) == false)
                return false;
            if (CheckBirthday(id.Substring(6, 8), out msg) == false)
                return false;
            return true;
        }
        /// <summary>
        /// Sums each digit times its weight, takes the sum mod 11 and maps the remainder through
        /// ri. Example: a remainder of 2 returns ri[2], which is 10 and matches a trailing X. Any
        /// non-digit stops at once with int.MinValue.
        /// </summary>
        public static int ComputeCode(string id, out string msg)
        {
            int sum = 0;
            int mod;
            for (int i = 0; i < id.Length; i++)
            {
                var ch = id[i];
                if (ch < '0' || ch > '9')
                {
                    msg = "出现了意外的字符";
                    return int.MinValue;
                }
                sum = sum + (id[i] - 48) * wi[i];
            }
            mod = sum % 11;
            msg = "";
            return ri[mod];
        }

        /// <summary>
        /// Accepts every input and returns an empty message, so the area code never causes a
        /// rejection.
        /// </summary>
        public static bool CheckAreaCode(string code, out string msg)
        {
            msg = "";
            return true;
        }


        /// <summary>
        /// 出生日期检查
        /// </summary>
        /// <returns></returns>
        public static bool CheckBirthday(string date, out string msg)
        {
            // TryParseExact with the fixed yyyyMMdd format accepts only real calendar dates, so
            // 19990230 is rejected while 20000229 passes.
            System.IFormatProvider ifp = System.Globalization.CultureInfo.GetCultureInfo("zh-CN");
            DateTime birthday;
            if (DateTime.TryParseExact(date, "yyyyMMdd", ifp, System.Globalization.DateTimeStyles.None, out birthday))
            {
                msg = "";
                return true;
            }
            else
            {
                msg = "身份证日期错误";
                return false;
            }
        }

    }

}
