/*
 * Screen region that turns UDP status messages into call-status updates on its child windows.
 * Prepare resolves the background image, subscribes to the static UDPListen event and starts the
 * listener on the configured port. Each datagram arrives on a thread-pool thread and is marshalled
 * to the dispatcher. There it is validated, split into fields and matched by window number against
 * the child ThroughScreenWindow views, whose items receive the status. Stop halts the shared
 * listener and Release also unsubscribes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using RendaDex.Media.Constant;
using QueueMode;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.PlayerComponent.Util;
using System.Windows.Controls;

namespace RendaDex.Media.PlayerComponent.Component.ThroughScreen
{
    /// <summary>
    /// 透屏区域控件
    /// </summary>
    [Description("throughscreenregion")]
    public class ThroughScreenRegion : BaseElementView
    {
        /// <summary>
        /// 背景图片的全路径
        /// </summary>
        private string background;

        public ThroughScreenRegion()
        {
            Visibility = Visibility.Visible;
        }

        public override void Prepare()
        {
            #region 读取背景

            // A relative path such as "img/bg.png" becomes FilePrefix + "img\bg.png"; it is kept
            // only if that file exists, so Play sets no image for a missing file.
            string bg = element.ElementData["background"];
            if (!string.IsNullOrEmpty(bg))
            {
                bg = bg.Replace(@"/", @"\");
                bg = element.DataProvider.FilePrefix + bg;
                if (File.Exists(bg))
                {
                    BitmapPool.RegisterBitmap(bg);
                    background = bg;
                }
            }

            #endregion

            // Removing before adding keeps a single subscription when Prepare runs more than once;
            // removing a handler that is not attached has no effect.
            UDPListen.pickDataEventHandler -= UDPListen_pickDataEventHandler;
            UDPListen.pickDataEventHandler += UDPListen_pickDataEventHandler;

            UDPListen.Start(cfg.throughScreenPort);
        }

        public override void Play()
        {
            if (element.Children.Count == 0)
            {
                // EmptyComplate is queued with BeginInvoke, so it runs after Play returns rather
                // than inside it.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    element.EmptyComplate();
                }));
            }

            if (!string.IsNullOrEmpty(background))
            {
                Background = new ImageBrush(BitmapPool.GetBitmap(background));
                Visibility = Visibility.Visible;
            }

            // Start again here so listening resumes after a Stop; while it is already running
            // UDPListen.Start returns immediately.
            UDPListen.Start(cfg.throughScreenPort);
        }

        public override bool DoAction(Model.ProgramData.ActionData action)
        {
            return true;
        }

        public override void Stop()
        {
            // UDPListen is static, so this stops reception for every subscriber, not only this
            // region.
            UDPListen.Stop();
            Background = null;
            Visibility = Visibility.Hidden;
        }

        public override void Release()
        {
            Stop();
            UDPListen.pickDataEventHandler -= UDPListen_pickDataEventHandler;
            base.Release();
        }

        public override bool TopMost()
        {
            return false;
        }

        /// <summary>
        /// Codes carried in field 5 of a message and parsed by name after upper-casing; numeric
        /// text such as "3" also parses through Enum.TryParse.
        /// </summary>
        public enum MsgType
        {
            L = 0,  //等待
            E = 1,  //暂停
            S = 2,  //服务
            W = 3,  //呼叫
            T = 4   //空闲
        }

        private void UDPListen_pickDataEventHandler(object obj)
        {
            // UDPListen raises the event on a pool thread, and the handler touches child views, so
            // the work runs on this element's dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    string msg = obj as string;
                    LogManger.log.Info("------ receive the message:{0}",msg);

                    if (!ValidMsg(msg))
                    {
                        LogManger.log.Error("message error:{0}", string.IsNullOrWhiteSpace(msg) ? "" : msg);
                        return;
                    }

                    // A valid message has eight comma fields: D, user, window number, queue,
                    // unused, type, business, E. For example "d,u1,03,a012,x,w,biz,e" gives window
                    // "03", queue "A012" and type Call. Upper-casing also upper-cases the user and
                    // business text.
                    string[] strArray = msg.ToUpper().Split(new char[] { ',' }); //获取消息数组

                    Format_Type type;

                    string userName = strArray[1];
                    string windNum = strArray[2];
                    string trsQueue = strArray[3];
                    string busName = strArray[6];

                    if (!ParseMsgType(msg, out type))  //解析msg中的显示类型
                    {
                        LogManger.log.Error("unkown msgtype:{0}", string.IsNullOrWhiteSpace(strArray[5]) ? "" : strArray[5]);
                        return;
                    }


                    // Every child window whose number matches is updated, not just the first.
                    foreach (var child in element.Children)
                    {
                        // Each level has its own try so one failing child or item is logged and
                        // the loop moves on to the rest.
                        try
                        {
                            var win = child.View as ThroughScreenWindow;
                            if(win == null)
                            {
                                continue;
                            }


                            // Window numbers are compared case-insensitively.
                            if (win.GetWinNumber().ToLower() != windNum.ToLower())
                            {
                                continue;
                            }


                            foreach (var windowChild in win.GetElement().Children)
                            {
                                if (windowChild.View is ThroughScreenItem)
                                {
                                    try
                                    {
                                        var screenItem = windowChild.View as ThroughScreenItem;
                                        if (screenItem == null)
                                            continue;
                                        // A status item gets the full state; a queue summary view
                                        // below gets only queue, window and business text.
                                        screenItem.SetCallStatus(type, userName, trsQueue, windNum, busName);

                                    }
                                    catch (Exception ex)
                                    {
                                        LogManger.log.Error(ex);
                                    }

                                }
                                if (windowChild.View is ThroughQueuesynthesize)
                                {
                                    try
                                    {
                                        var callInfo = windowChild.View as ThroughQueuesynthesize;
                                        if (callInfo == null)
                                            continue;
                                        callInfo.SetCallText(trsQueue,windNum,busName);

                                    }
                                    catch (Exception ex)
                                    {
                                        LogManger.log.Error(ex);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManger.log.Error(ex);
                        }
                    }

                }
                catch (Exception ex)
                {
                    LogManger.log.Error(ex);
                }
            }));
        }

        /// <summary>
        /// NUL characters and surrounding whitespace are removed before the checks. The message
        /// must then split into exactly eight fields that begin with D and end with E, in any
        /// letter case.
        /// </summary>
        private bool ValidMsg(string msg)
        {
            if (string.IsNullOrEmpty(msg))
                return false;

            msg = msg.Replace("\0", "");
            msg = msg.Trim();

            if (string.IsNullOrEmpty(msg))
                return false;

            if (!msg.Contains(","))
                return false;

            string[] msgArray = msg.ToUpper().Split(new char[] { ',' });

            if (msgArray.Length != 8)
                return false;

            if (msgArray[0] != "D" || msgArray[7] != "E")
                return false;

            return true;
        }

        private bool ParseMsgType(string msg, out Format_Type type)
        {
            // The raw message is split again here, untrimmed, so field 5 is read the same way as
            // in the handler.
            string[] strArray = msg.ToUpper().Split(new char[] { ',' });
            // The out value is set before any early return, so callers always get a defined value.
            type = Format_Type.Free;
            MsgType msgType;
            // TryParse accepts undefined numeric text such as "9"; such a value matches no branch
            // below and ends in the final else.
            if (!Enum.TryParse(strArray[5], out msgType))  //解析msg中的显示类型
            {
                return false;
            }

            if (msgType == MsgType.W)
                type = Format_Type.Call;
            else if (msgType == MsgType.E)
                type = Format_Type.Pause;
            else if (msgType == MsgType.T || msgType == MsgType.L)
                type = Format_Type.Free;
            else if (msgType == MsgType.S)
                type = Format_Type.Work;
            else
                return false;

            return true;
        }
    }
}
