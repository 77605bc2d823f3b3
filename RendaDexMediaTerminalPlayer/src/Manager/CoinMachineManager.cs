/*
 * Counts coins reported by a serial coin acceptor until a target count is reached. The constructor
 * fixes the target and attaches a DataReceived handler, and StartOpen opens the port named in
 * PlayerConfig. Each read whose hex text contains "81" counts one coin. On reaching the target,
 * the handler raises InputCoinFinishedSingnal, resets the count and closes the port. Callers poll
 * that flag and call SetInputCoinFinished to clear it, while StartErrorListen retries opening on a
 * background thread until data first arrives.
 */
using System;
using System.IO.Ports;
using System.Threading;
using RendaDex.Media.Constant;

namespace RendaDex.Media.Terminal.Player.Manager
{
    public class CoinMachineManager
    {
        private SerialPort sPort;

        /// <summary>
        /// 投币结束指示器 true:结束
        /// </summary>
        public bool InputCoinFinishedSingnal
        {
            get;set;
        }
        /// <summary>
        /// 当前投币个数
        /// </summary>
        private int inputCoinCount;

        /// <summary>
        /// 需要投币的总个数
        /// </summary>
        private int totalCoinCount;

        public CoinMachineManager(int needlCoinCount)
        {
            InputCoinFinishedSingnal = false;
            inputCoinCount = 0;
            totalCoinCount = needlCoinCount; 
            sPort = new SerialPort();
            // Runs on the serial port's event thread, not the caller's.
            sPort.DataReceived += new SerialDataReceivedEventHandler((sender, e) =>
            {
               if (sPort.IsOpen)
               {
                    byte[] readBuffer = new byte[sPort.ReadBufferSize];
                    // Reads whatever is buffered, up to ReadBufferSize bytes; one whole read
                    // counts as at most one coin however many bytes it holds.
                    int realLength = sPort.Read(readBuffer, 0, readBuffer.Length);
                    if (0 == realLength) { return; }
                    // Any received data marks the port as really open, which ends ErrorListen's
                    // retry loop.
                    ComIsReallyOpend = true;
                    if (byteToHexStr(readBuffer, realLength).Contains("81"))
                    {
                        inputCoinCount++;
                        if (inputCoinCount == totalCoinCount)
                        {
                            InputCoinFinishedSingnal = true;
                            // The flag stays true after the count resets and the port closes,
                            // until SetInputCoinFinished clears it.
                            inputCoinCount = 0;
                            Close();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// COM口是否已收到数据（确实已打开）
        /// </summary>
        public   bool ComIsReallyOpend;

        private Thread _OpenErrorListen;//开启错误监听线程、

        /// <summary>
        /// 需要连接COM口时调用
        /// </summary>
        /// <returns></returns>
        public bool StartOpen()
        {
            if (!sPort.IsOpen) { return DoWork(); } else { return true; }
        }

        public void StartErrorListen()
        {
            _OpenErrorListen = new Thread(ErrorListen);
            _OpenErrorListen.IsBackground = true;
            _OpenErrorListen.Start();
        }

        private void ErrorListen()
        {
            // Calls DoWork back to back until the first data arrives.
            while (!ComIsReallyOpend)
            {
                DoWork();
            }
        }

        private bool DoWork()
        {
            try
            {
                // The port name is read again from PlayerConfig on each attempt; an open failure
                // is logged and shows up only as the false result.
                sPort.PortName = PlayerConfig.Init().CoinMachinePort;
                sPort.Open();
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }
            return sPort.IsOpen;
        }
        /// <summary>
        /// 转换成16进制
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        private string byteToHexStr(byte[] bytes, int count)
        {
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < count; i++)
                {
                    // Two uppercase hex digits per byte, e.g. bytes 0x81, 0x0A give "810A".
                    returnStr += bytes[i].ToString("X2");
                }
            }
            return returnStr;
        }

        /// <summary>
        /// 设置投币结束状态，并关闭操作
        /// </summary>
        public void SetInputCoinFinished()
        {
            // Clears the flag before closing, so the next wait starts from false.
            InputCoinFinishedSingnal = false;
            this.Close();
        }

        public void Close()
        {
            try
            {
                if (sPort.IsOpen)
                {
                    sPort.Close();
                }
            }
            catch (Exception ex)
            {
                NTrace.LogAppError(App.AppName, ex);
            }
        }
    }
}
