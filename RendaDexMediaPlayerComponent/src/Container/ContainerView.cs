/*
 * A hidden container element that paints an optional background image and returns the screen to
 * its home state after a configured idle time. In an interaction layout that holds a ticket
 * container, it also switches to that container when a GPIO presence sensor fires. Prepare reads
 * background, returntime and layout from the element data, subscribes to ReturnTimeListener and
 * starts the sensor tasks; Play then shows the background. The timeout handler and the sensor
 * action run on the dispatcher. The sensor polling runs on background tasks that share
 * _lastInductionTime under _lockObj.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.PlayerComponent.Layout.Interation;
using RendaDex.Media.PlayerComponent.StatePanel;
using RendaDex.Media.PlayerComponent.Util;
using RendaDex.Media.PlayerComponent.Web;

namespace RendaDex.Media.PlayerComponent.Container
{
    /// <summary>
    /// 容器角色
    /// </summary>
    [Description("container")]
    public class ContainerView : BaseElementView
    {
        private string background;
        /// <summary>
        /// Seconds after the last detection during which the sensor keeps pulling the screen to the
        /// ticket container.
        /// </summary>
        private int _inductionInterval = 60;
        private static object _lockObj = new object();
        /// <summary>
        /// Static, so every ContainerView shares one detection time; DateTime.MinValue means
        /// nothing has been detected yet.
        /// </summary>
        private static DateTime _lastInductionTime = DateTime.MinValue;
        private System.Threading.CancellationTokenSource _sensorCts;

        public ContainerView()
        {
            // The view stays hidden unless Play finds a prepared background.
            Visibility = Visibility.Hidden;
        }

        public override void Prepare()
        {
            try
            {
                // The path is turned into a Windows path under the data provider's prefix, e.g.
                // "img/bg.jpg" becomes FilePrefix + "img\bg.jpg". It is registered only if that
                // file exists; otherwise background stays null and Play keeps the view hidden.
                var backgroundFile = element.ElementData["background"];
                if (!string.IsNullOrEmpty(backgroundFile))
                {
                    backgroundFile = backgroundFile.Replace("/", "\\");
                    backgroundFile = element.DataProvider.FilePrefix + backgroundFile;
                    if (File.Exists(backgroundFile))
                    {
                        BitmapPool.RegisterBitmap(backgroundFile);
                        background = backgroundFile;
                    }
                }

                //回到首页时间
                var time = element.ElementData["returntime"];
                int value = 5;
                if (!int.TryParse(time, out value)) value = 5;
                if (value > 0)
                {
                    // Seconds to milliseconds, e.g. returntime 30 gives 30000. The handler is
                    // added once however often Prepare runs and removed in Release, and the shared
                    // listener is started only if it is not already running.
                    ReturnTimeListener.SetReturnTime(value * 1000);
                    ReturnTimeListener.ReturnTimeoutEvent -= new ReturnTimeoutEventHandler(Instance_ReturnTimeoutEvent);
                    ReturnTimeListener.ReturnTimeoutEvent += new ReturnTimeoutEventHandler(Instance_ReturnTimeoutEvent);
                    if (!ReturnTimeListener.IsRunning)
                    {
                        ReturnTimeListener.StartThInterval();
                    }
                }

                //红外感应
                var layout = element.ElementData["layout"];
                // The layout check ignores case; the sensor tasks start only when a ticket
                // container exists somewhere in the child tree.
                if (!string.IsNullOrWhiteSpace(layout) && layout.ToLower() == "interaction")
                {
                    Element ticketElement;
                    GetTicketElement(element.Children, out ticketElement);
                    if (ticketElement != null)
                    {
                        StartListeningInfraredSensor();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs when the idle timeout fires and queues three UI-thread actions in order: switch an
        /// interaction layout to home, then reset every state panel, then send every web player
        /// back to its home URL.
        /// </summary>
        void Instance_ReturnTimeoutEvent(object sender)
        {
            var layout = this.element.Layout;
            if (layout != null && layout is InteractionLayout)
            {
                var interation = (InteractionLayout)layout;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    interation.ChangeToHome();
                }));
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                allState_ChangedToIndexZero(element);
            }));
            Dispatcher.BeginInvoke(new Action(() =>
            {
                allIE_ChangedToHomeUrl(element);
            }));
        }

        public override void Play()
        {
            try
            {
                // With no children there is nothing to play, so completion is signalled through
                // the dispatcher rather than inside Play.
                if (element.Children.Count == 0)
                {
                    Dispatcher.BeginInvoke(new Action(() => { element.EmptyComplate(); }));
                }
                if (!string.IsNullOrEmpty(background))
                {
                    ImageSource image = BitmapPool.GetBitmap(background);
                    Background = new ImageBrush(image);
                    Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only the "change" action with an interaction layout does anything; it switches to the
        /// child whose id is in contentId. Every action reports true.
        /// </summary>
        public override bool DoAction(ActionData action)
        {
            if (action["action"] == "change")
            {
                var layout = this.element.Layout;
                if (layout != null && layout is InteractionLayout)
                {
                    ((InteractionLayout)layout).ChangeById(action["contentId"]);
                }
            }
            return true;
        }

        public override void Stop()
        {
            this.Background = null;
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Stop runs first so the background brush is dropped before the base release; the idle
        /// timeout handler and the sensor tasks are released with the view.
        /// </summary>
        public override void Release()
        {
            Stop();
            ReturnTimeListener.ReturnTimeoutEvent -= new ReturnTimeoutEventHandler(Instance_ReturnTimeoutEvent);
            if (_sensorCts != null)
            {
                _sensorCts.Cancel();
                _sensorCts = null;
            }
            base.Release();
        }

        public override void DoDraw()
        {
            return;
        }

        public override bool TopMost()
        {
            return false;
        }

        /// <summary>
        /// Walks the element tree depth first and resets each state panel, then also checks the
        /// direct WPF children of e.Container. Any exception silently ends the walk, so panels
        /// after the failing one are not reset.
        /// </summary>
        public static void allState_ChangedToIndexZero(Element e)
        {
            try
            {
                foreach (Element child in e.Children)
                {
                    if (child.View is StatePanel.StatePanel)//状态面板
                    {
                        (child.View as StatePanel.StatePanel).ReturnHome();
                    }
                    if (child.Children.Count > 0)
                    {
                        allState_ChangedToIndexZero(child);
                    }
                }
                foreach (var item in e.Container.Children)
                {
                    if (item is StatePanel.StatePanel)//状态面板
                    {
                        ((StatePanel.StatePanel)item).ReturnHome();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same walk as allState_ChangedToIndexZero, but it sends each WebPlayer back to its home
        /// URL.
        /// </summary>
        public static void allIE_ChangedToHomeUrl(Element e)
        {
            try
            {
                foreach (Element child in e.Children)
                {
                    if (child.View is WebPlayer)//ie
                    {
                        (child.View as WebPlayer).ReturnHomeURL();
                    }
                    if (child.Children.Count > 0)
                    {
                        allIE_ChangedToHomeUrl(child);
                    }
                }
                foreach (var item in e.Container.Children)
                {
                    if (item is WebPlayer)//ie
                    {
                        ((WebPlayer)item).ReturnHomeURL();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts two background tasks, which run until the next call or Release cancels them. One
        /// samples the sensor every 3 s and stamps the detection time; the other checks that time
        /// every 5 s and queues InfraredSensorAction on the dispatcher.
        /// </summary>
        private void StartListeningInfraredSensor()
        {
            if (_sensorCts != null)
            {
                _sensorCts.Cancel();
            }
            _sensorCts = new System.Threading.CancellationTokenSource();
            var token = _sensorCts.Token;
            Task.Factory.StartNew(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // The GPIO address comes from the "Address" app setting. If the setting is
                        // missing or is not a valid UInt16, this throws; the error is swallowed
                        // and no detection is ever recorded.
                        var address = Convert.ToUInt16(ConfigurationManager.AppSettings["Address"].ToString());
                        ushort pin = 1;
                        if (GPIOHelper.GPIO.GetValue(address, pin) == 1)
                        {
                            lock (_lockObj)
                            {
                                _lastInductionTime = DateTime.Now;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    System.Threading.Thread.Sleep(3000);
                }
            });
            Task.Factory.StartNew(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        lock (_lockObj)
                        {
                            // Skips the check until a first detection has changed the time away
                            // from DateTime.MinValue.
                            if (Math.Abs((_lastInductionTime - DateTime.MinValue).TotalSeconds) > 0)
                            {
                                // A detection at 10:00:00 keeps queueing the action on every 5 s
                                // check up to 10:01:00, about twelve times. Each run resets the
                                // return timer, so the idle timeout does not fire while someone is
                                // present.
                                if ((DateTime.Now - _lastInductionTime).TotalSeconds <= _inductionInterval)
                                {
                                    this.Dispatcher.BeginInvoke(new Action(InfraredSensorAction));
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    System.Threading.Thread.Sleep(5000);
                }
            });
        }

        /// <summary>
        /// Resets the idle timer and switches to the ticket container, but only when the active
        /// child has a different id. With no active child, no switch happens.
        /// </summary>
        private void InfraredSensorAction()
        {
            var layout = this.element.Layout;
            if (layout != null && layout is InteractionLayout)
            {
                Element ticketElement;
                GetTicketElement(element.Children, out ticketElement);
                if (ticketElement != null)
                {
                    ReturnTimeListener.ResetReturnTime();
                    var ticketId = ticketElement.ElementData["id"];
                    var interationlayout = (InteractionLayout)layout;
                    var currentelement = interationlayout.GetActiveChild();
                    if (currentelement != null && currentelement.ElementData["id"] != ticketId)
                    {
                        interationlayout.ChangeById(ticketId);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search for the first container whose type is "container" in any case and
        /// whose name is exactly "ticket". The out parameter is reset to null on each call, and a
        /// hit in a subtree ends the outer loop.
        /// </summary>
        private void GetTicketElement(List<Element> elements, out Element element)
        {
            element = null;
            if (elements != null && elements.Count > 0)
            {
                foreach (var item in elements)
                {
                    if (item.ElementData["type"].ToLower() == "container" && item.ElementData["name"] == "ticket")
                    {
                        element = item;
                        break;
                    }
                    if (item.Children.Count > 0)
                    {
                        GetTicketElement(item.Children, out element);
                        if (element != null)
                        {
                            break;
                        }
                    }
                }
            }
        }
    }
}
