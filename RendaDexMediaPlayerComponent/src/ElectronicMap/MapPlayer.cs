/*
 * Hosts an external map program as a player element through an IApplication window. Prepare builds
 * a status record, takes the application registered under the element id or registers
 * SingletonApp.Instance for it, and sets the window rectangle from the element geometry. Play
 * picks its action by state: with no items it reports empty completion, when stopped it reshows
 * the window, and otherwise it launches the executable and moves the window. Stop and Release both
 * hide the window.
 */
using System;
using System.Windows;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Controls.Application;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;
using RendaDex.Media.PlayerComponent.Util;
using RendaDex.Media.Model.ProgramData;
namespace RendaDex.Media.PlayerComponent.ElectronicMap
{
    /// <summary>
    /// 外部地图程序元素
    /// </summary>
    /// 
    public class MapPlayer : BaseElementView, IStatusable
    {
        /// <summary>
        /// 当前画面的状态
        /// </summary>
        private ElementStatus CurrentStatus;
        private ElementData data;

        /// <summary>
        /// The executable is resolved under the application base directory.
        /// </summary>
        private string MapExePath = AppDomain.CurrentDomain.BaseDirectory + "\\MarketMap\\MarketMap.exe";

        IApplication MapApp;


        public override void Prepare()
        {
            data = element.ElementData;
            this.CurrentStatus = new ElementStatus();
            CurrentStatus.ID = data["id"];
            CurrentStatus.Typename = data["type"];
            foreach (var item in data.Items)
            {
                this.CurrentStatus.ProgramChildNodeAttrs.Add(
                    new ElementItemStatus { ID = item["id"], Src = item["src"], Status = "WAITING" });
            }
            string id = data["id"];
            // Reuses an application already pooled under this id; otherwise it registers one, so
            // later elements with the same id share it.
            var app = ApplicationPool.Get(id);
            if (app == null)
            {
                app = SingletonApp.Instance;
                ApplicationPool.Register(id, app);
            }
            MapApp = app;

            // The rectangle is set here, before Play calls MoveWindows.
            MapApp.RectWindow = new System.Drawing.Rectangle(element.x, element.y, element.width, element.height);
            base.Prepare();

            
        }
        public override void Play()
        {
            //根据当前数据项创建元素
            if (data == null || data.Items == null || data.Items.Count == 0)
            {
                // With no data or items, empty completion is reported through the dispatcher and
                // nothing is shown.
                this.Dispatcher.BeginInvoke((Action)delegate
                {
                    element.EmptyComplate();
                });
                return;
            }
            if (CurrentState == Implements.PlayState.PLAYING)
            {
                return;
            }
            else if (CurrentState == Implements.PlayState.PAUSED)
            {
            }
            else if (CurrentState == Implements.PlayState.STOPED)
            {
                // A stopped element only reshows the existing window without a path.
                MapApp.ShowWindows();
            }
            else
            {
                // Any other state, such as never played, starts the program from its path and then
                // positions it.
                MapApp.ShowWindows(MapExePath);
                MapApp.MoveWindows();
            }
        }

        public override void Pause()
        {
            base.Pause();

        }
        public override void Stop()
        {
            ResetPlayStatus(ref CurrentStatus);
            base.Stop();
            this.Visibility = Visibility.Hidden;

            // Hiding is guarded so an error is logged and Stop still completes.
            try
            {
                MapApp.HideWindows();
            }
            catch (Exception ex)
            {
                LogManger.log.Error(ex);
            }
        }

        public override void Release()
        {
            base.Release();
            // Release hides the window without a guard, so an error here propagates to the caller.
            MapApp.HideWindows();
        }



        public ElementStatus GetStatus()
        {
            return this.CurrentStatus;
        }
    }
}
