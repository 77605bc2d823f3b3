/*
 * Shows one destination on the floor maps and animates the walking route to it. On Loaded it fills
 * in a shop's logo, photo and description, resolves the target point from the MapPointInfo kind
 * and marks it. It then parses that target's slice of the route file into per-floor x,y arrays and
 * starts a background thread. Floor by floor, the thread reads the panel size through the
 * dispatcher, recomputes the provider's shared scale, swaps the floor image, marks the kiosk on
 * its own floor and drops every sixth point. At the end it marks the target again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using RendaDex.Media.PlayerComponent.Controls.Models;


namespace RendaDex.Media.PlayerComponent.Controls.ElectronicMap
{
    /// <summary>
    /// NavigationMap.xaml 的交互逻辑
    /// </summary>
    public partial class NavigationMap : UserControl
    {
        /// <summary>
        /// 路线记录，key:路线所在楼层，value:坐标值（坐标点列表）
        /// </summary>
        Dictionary<string, int[,]> FloorRoutes;//路线

        MapPointInfo mMapPoint;
        MapDataProvider mDataProvider = MapDataProvider.Instance;

        /// <summary>
        /// The destination point; it stays null when the unit kind has no case in LoadRoute, and
        /// then nothing is drawn.
        /// </summary>
        MapUnitInfo MapInfo;//map的相关信息

        public NavigationMap(MapPointInfo mapPoint)
        {
            InitializeComponent();
            mMapPoint = mapPoint;//获得的参数
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only shops show store details. MarkCode must name an existing store, because store
            // is used without a check.
            if (mMapPoint.Unit == MapUnit.Shop)
            {
                var store = mDataProvider.StoreInfoWithNum(mMapPoint.MarkCode);
                ImgLogo.Source = new BitmapImage(new Uri(mDataProvider.MapPath(store.Logo)));
                ImgRoom.Source = new BitmapImage(new Uri(mDataProvider.MapPath(store.Room)));
                TxtDescribe.Text = store.Describe;
            }
            LoadRoute(mMapPoint.Floor, mMapPoint.Area, mMapPoint.Unit);
        }

        /// <summary>
        /// 读取路线
        /// </summary>
        /// <param name="floor">楼层信息（1-f等）</param>
        /// <param name="area">区域</param>
        /// <param name="unit">选择的模型类型，主要是全程导航和店铺导航用</param>
        private void LoadRoute(string floor, string area, MapUnit unit)
        {
            string prefix = string.Empty;
            switch (unit)
            {
                case MapUnit.Shop:
                    prefix = "S";
                    // Shop and bank keys are prefix + area + "-" + floor. For example, area "101"
                    // on floor "1F" gives "S101-1F" for a shop or "B101-1F" for a bank.
                    MapInfo = mDataProvider.MapUnitInfoWithNum(prefix + area + "-" + floor);
                    break;
                case MapUnit.Bank:
                    prefix = "B";
                    MapInfo = mDataProvider.MapUnitInfoWithNum(prefix + area + "-" + floor);
                    break;
                // Restroom and nursery use the single fixed points the provider caches; floor and
                // area are ignored.
                case MapUnit.WashRoom:
                    MapInfo = mDataProvider.WashRoom;
                    break;
                case MapUnit.YuYingShi:
                    MapInfo = mDataProvider.YuYingShi;
                    break;
            }

            // RunDraw clears the marker drawn here when it switches to the first floor, then draws
            // the target again once the animation ends.
            if (MapInfo != null)
            {
                //加载目标地点
                LoadTarget(MapInfo, "");
                //加载路线
                LoadRoute(MapInfo);

                //绘制路线
                DrawRoute();
            }
        }

        /// <summary>
        /// 加载目标位置
        /// </summary>
        /// <param name="unit"></param>
        private void LoadTarget(MapUnitInfo unit, string Name)
        {
            //在canvas中绘制目标地点
            DrawElli(unit.LocationX, unit.LocationY, Brushes.Yellow, 8);
        }

        /// <summary>
        /// 加载位置信息
        /// </summary>
        /// <param name="Location"></param>
        private void LoadLocation(MapUnitInfo Location)
        {
            DrawElli(Location.LocationX, Location.LocationY, Brushes.Blue, 8);
        }

        /// <summary>
        /// 从文件中加载路线到具体文件上
        /// </summary>
        /// <param name="unit"></param>
        private void LoadRoute(MapUnitInfo unit)
        {
            // Seeks route.i to the target's PathIndex and reads PathLength characters, which is
            // the slice location.i assigned to this target.
            var reader = File.OpenText(mDataProvider.RouteFile);
            char[] chars = new char[unit.PathLength];
            reader.BaseStream.Seek(unit.PathIndex, SeekOrigin.Begin);
            reader.Read(chars, 0, unit.PathLength);
            reader.Close();
            string route = new string(chars);
            // The slice alternates a floor key with a comma-separated x,y list, so
            // "1F|10,20,30,40|2F|5,6" gives a 2x2 array for 1F and a 1x2 array for 2F. An odd
            // count of numbers loses the last one to integer division, and a repeated floor key
            // makes Dictionary.Add throw.
            string[] parts = route.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            // Replaced on every call, so only the latest target's route is kept.
            FloorRoutes = new Dictionary<string, int[,]>();
            for (int i = 0; i < parts.Length; i += 2)
            {
                string floor = parts[i];
                string[] coordinates = parts[i + 1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                int[,] points = new int[coordinates.Length / 2, 2];
                for (int j = 0; j < points.GetLength(0); j++)
                {
                    int x = int.Parse(coordinates[j * 2]);
                    int y = int.Parse(coordinates[j * 2 + 1]);
                    points[j, 0] = x;
                    points[j, 1] = y;
                }
                FloorRoutes.Add(floor, points);
            }
        }

        /// <summary>
        /// Only one animation runs at a time; DrawRoute aborts the previous thread before starting
        /// another.
        /// </summary>
        Thread threadDraw;//绘制路线的线程

        /// <summary>
        /// 绘制路线，这个全程路线将启用线程播放
        /// </summary>
        private void DrawRoute()
        {
            if (threadDraw != null)
            {
                try
                {
                    threadDraw.Abort();
                    threadDraw = null;
                }
                catch (ThreadAbortException)
                { }
            }
            threadDraw = new Thread(RunDraw);
            // Runs in the background, so an unfinished animation does not keep the process alive
            // on exit.
            threadDraw.IsBackground = true;
            threadDraw.Start();
        }

        /// <summary>
        /// 跑线程绘制路线
        /// </summary>
        private void RunDraw()
        {
            foreach (var key in FloorRoutes.Keys)
            {
                // Each route floor key must equal some FloorInfo.Num, because the result is used
                // without a null check.
                FloorInfo floor = mDataProvider.FloorInfoWithNum(key);
                double panelWidth = 0, panelHeight = 0;
                // Invoke blocks until the UI thread supplies the size, so ComputeDx below gets
                // real values rather than the starting zeros.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    panelWidth = MapPanel.ActualWidth;
                    panelHeight = MapPanel.ActualHeight;
                }));
                // Writes the singleton's shared scale and offsets; DrawElli later reads them on
                // the UI thread for every marker on this floor.
                mDataProvider.ComputeDx(panelWidth, panelHeight, floor.Width, floor.Height);
                //先暂停、清理绘制过的元素，更换地图
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // This is queued before the floor's dots, and the dispatcher runs
                    // same-priority items in order, so the old floor is cleared and the new image
                    // set before any dot appears.
                    MapRoutePanel.Children.Clear();
                    ImgMap.Source = new BitmapImage(new Uri(mDataProvider.MapPath(floor.Image)));
                    //地图上绘制位置
                    if (mDataProvider.Location.Floor == key)
                    {
                        LoadLocation(mDataProvider.Location);
                    }
                }));

                int[,] path = FloorRoutes[key];
                // Only every sixth point is drawn, each followed by a 0.2 s pause; 30 points give
                // dots at indices 0, 6, 12, 18 and 24.
                for (int i = 0; i < path.GetLength(0); i++)
                {
                    //加载具体坐标
                    if (i % 6 == 0)
                    {
                        // A per-iteration copy for the closure, since the queued delegate runs
                        // after i has moved on.
                        int index = i;
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            DrawElli(path[index, 0], path[index, 1], Brushes.Red, 5);
                        }));
                        Thread.Sleep(200);//线程暂停0.2s
                    }
                }
            }
            //全程播放同样绘制目标位置
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Draws the target again, because the floor changes cleared the first marker.
                LoadTarget(MapInfo, "");
            }));
        }

        /// <summary>
        /// 绘制圆圈表示路线
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="brush"></param>
        /// <param name="r"></param>
        private void DrawElli(double x, double y, Brush brush, double r)
        {
            Ellipse ellipse = new Ellipse();
            // r is a diameter in bitmap pixels, scaled to panel units, and half of it is
            // subtracted so the circle is centred on the point. Example: scale 0.8, zero offset, x
            // 100 and r 8 give a diameter of 6.4 and a left of 80 - 3.2 = 76.8.
            r = r * mDataProvider.Scle;
            ellipse.Fill = brush;
            ellipse.Width = r;
            ellipse.Height = r;
            Canvas.SetLeft(ellipse, mDataProvider.Scle * x - r / 2 + mDataProvider.DxX);
            Canvas.SetTop(ellipse, mDataProvider.Scle * y - r / 2 + mDataProvider.DxY);
            MapRoutePanel.Children.Add(ellipse);
        }
        
        /// <summary>
        /// 开启线程绘制路线
        /// </summary>
        private void QWFF_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Replays the animation from the first floor, using the FloorRoutes already loaded.
            DrawRoute();//开启线程
        }
    }
}
