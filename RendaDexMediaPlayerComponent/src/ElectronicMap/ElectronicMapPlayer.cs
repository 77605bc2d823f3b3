/*
 * Shows an electronic map element that first waits for two data sources and then lets the viewer
 * look up a store by name. Prepare builds a status record from the element data, then registers a
 * map callback and a store callback with the element's data provider. Each callback loads its file
 * into the shared MapDataProvider instance and bumps a counter. Once both have reported, the view
 * is replaced with a query panel. Picking a store in that panel replaces the panel with a
 * navigation map marked at that store, and these view changes are posted to the dispatcher.
 */
using RendaDex.Media.PlayerComponent.Controls.ElectronicMap;
using RendaDex.Media.PlayerComponent.Controls.Models;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using RendaDex.Media.Model.Other;
using RendaDex.Media.PlayerComponent.Controls;
using RendaDex.Media.Model.ProgramData;
namespace RendaDex.Media.PlayerComponent.ElectronicMap
{
    /// <summary>
    /// 电子地图元素
    /// </summary>
    /// 
    [Description("electronicmap")]
    public class ElectronicMapPlayer : BaseElementView, IStatusable
    {
        /// <summary>
        /// 当前画面的状态
        /// </summary>
        private ElementStatus CurrentStatus;
        private ElementData data;

        IDataProvider dataProvide;

        QueryPanelBase baseQuery;
        /// <summary>
        /// Counts reported data sources; Finished acts only when this equals exactly 2 and nothing
        /// resets it, so reports beyond the second never reopen the panel.
        /// </summary>
        int finished = 0;
        public override void Prepare()
        {
            data = element.ElementData;
            this.CurrentStatus = new ElementStatus();
            this.CurrentStatus.ID = data["id"];
            this.CurrentStatus.Typename = data["type"];
            // Every child item starts in the WAITING state.
            foreach (var item in data.Items)
            {
                this.CurrentStatus.ProgramChildNodeAttrs.Add(
                    new ElementItemStatus { ID = item["id"], Src = item["src"], Status = "WAITING" });
            }

            this.dataProvide = element.DataProvider;

            this.Background = Brushes.White;
            // The file prefix is copied onto the shared map provider before the observers are
            // attached.
            MapDataProvider.Instance.FilePrefix = dataProvide.FilePrefix;
            MapDataCallBack mapDataCallBack = new MapDataCallBack();
            mapDataCallBack.DataSourceFinishEvent += MapDataFinish;

            StoreDataCallBack storeDataCallBack = new StoreDataCallBack();
            storeDataCallBack.DataSourceFinishEvent += StoreDataFinish;

            // Keys are the source value with a type prefix, e.g. a mapDataSource of "A" gives
            // "map:A".
            string mapDataKey = "map:" + data["mapDataSource"];
            string storeDataKey = "store:" + data["storeDataSource"];

            // Attach order does not matter, since the callbacks only increment the shared counter
            // and either may finish first.
            dataProvide.AttachObserver("datasource", "addlistener", storeDataKey, storeDataCallBack);
            dataProvide.AttachObserver("datasource", "addlistener", mapDataKey, mapDataCallBack);

            base.Prepare();
        }
        public override void Play()
        {
            if (CurrentState == Implements.PlayState.PLAYING)
            {
                return;
            }
            // Play only makes the view visible; its content is built by the data callbacks.
            this.Visibility = Visibility.Visible;
        }

        public override void Pause()
        {
            base.Pause();

        }
        public override void Stop()
        {
            // Stop resets the status and pauses rather than calling base.Stop, then hides the
            // view.
            ResetPlayStatus(ref CurrentStatus);
            base.Pause();
            this.Visibility = Visibility.Hidden;
        }

        public override void Release()
        {
            base.Release();
        }

        public override bool DoAction(ActionData action)
        {
            // Any action, whatever its content, rebuilds the query panel and discards a map being
            // shown.
            ShowQueryPanel("");
            return base.DoAction(action);
        }

        private void ShowQueryPanel(string type = "")
        {
            this.Dispatcher.BeginInvoke((Action)delegate
             {
                 // Clearing first keeps only one panel in the view; each call builds a new panel
                 // and subscribes to that instance only.
                 this.Children.Clear();
                 baseQuery = new QueryPanelByName();
                 baseQuery.SelectedChangedEvent += baseQuery_SelectedChangedEvent;
                 this.Children.Add(baseQuery);
             });
        }

        void baseQuery_SelectedChangedEvent(object sender, StoreSelectedEventHandlerArgs args)
        {
            this.Dispatcher.BeginInvoke((Action)delegate
            {
                // Swaps the panel for a map that marks the chosen store as a shop on its area and
                // floor.
                this.Children.Clear();
                NavigationMap map = new NavigationMap(new MapPointInfo
                {
                    Area = args.Store.Area,
                    Floor = args.Store.Floor,
                    Unit = MapUnit.Shop,
                    MarkCode = args.Store.Code

                });
                this.Children.Add(map);
            });
        }

        void Finished()
        {
            finished++;
            // Example: the store callback raises this to 1, the map callback raises it to 2, and
            // only then is the panel shown.
            if (finished == 2)
            {
                ShowQueryPanel("");
            }
        }

        public void MapDataFinish(string mapDirectory)
        {
            // A blank directory skips loading but still counts as finished.
            if (!string.IsNullOrWhiteSpace(mapDirectory))
            {
                MapDataProvider.Instance.InitializeMapData(mapDirectory);
            }
            Finished();
        }


        /// <summary>
        /// 获取可用的门店数据
        /// </summary>
        /// <param name="storeFile"></param>
        public void StoreDataFinish(string storeFile)
        {
            if (!string.IsNullOrWhiteSpace(storeFile))
            {
                // Same rule as the map callback: a blank file name is skipped but still counted.
                MapDataProvider.Instance.InitializeStoreData(storeFile);
            }
            Finished();
        }

        public ElementStatus GetStatus()
        {
            return this.CurrentStatus;
        }
    }

    /// <summary>
    /// 下载接口服务
    /// </summary>
    /// 
    public class MapDataCallBack : IonFinishListener<string>
    {
        public event DataSourceFinishEventHandler DataSourceFinishEvent;



        public void OnFinished(string e)
        {
            // With no subscriber the result is dropped.
            if (DataSourceFinishEvent != null)
            {
                DataSourceFinishEvent(e);
            }
        }

        /// <summary>
        /// Errors are not forwarded, so a failed source never counts toward the two reports
        /// Finished waits for.
        /// </summary>
        public void OnError()
        {
        }
    }
    public class StoreDataCallBack : IonFinishListener<string>
    {
        public event DataSourceFinishEventHandler DataSourceFinishEvent;

        public void OnFinished(string e)
        {
            if (DataSourceFinishEvent != null)
            {
                DataSourceFinishEvent(e);
            }
        }

        public void OnError()
        {
        }
    }
}
