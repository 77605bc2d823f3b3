/*
 * Holds one shared copy of the store list, floor list and map points, and answers the kiosk's
 * lookups over them. InitializeStoreData reads store.d. InitializeMapData reads floor.d and
 * location.i and records where route.i is. Every lookup dereferences these lists, so both loaders
 * must run first, and IsInitialized reports whether they have. ComputeDx stores a scale and
 * centring offsets that callers read back through Scle, DxX and DxY, so the most recent call
 * decides where every later point is placed. MapPath resolves image paths against FilePrefix.
 */
using RendaDex.Media.PlayerComponent.Controls.Models;
using RendaDex.Media.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;

namespace RendaDex.Media.PlayerComponent.Controls.ElectronicMap
{
    public class MapDataProvider
    {
        private static MapDataProvider instance;
        /// <summary>
        /// Lets one thread at a time create the instance; the count starts at 1 and is capped at 1.
        /// </summary>
        private static Semaphore sigletonSemaphore = new Semaphore(1, 1);//建立一个信号量实例
        private MapDataProvider() { }

        public static MapDataProvider Instance
        {
            get
            {
                // Double-checked: this outer test skips the semaphore once the instance exists,
                // and the inner test stops a thread that waited at WaitOne from creating a second
                // one.
                if (instance == null)
                {
                    // Set only after WaitOne returns, so the finally block releases only a slot
                    // this thread actually holds.
                    bool acquired = false;
                    try
                    {
                        sigletonSemaphore.WaitOne();//开始信号等待获取资源
                        acquired = true;
                        if (instance == null)
                        {
                            instance = new MapDataProvider();
                        }
                    }
                    finally
                    {
                        if (acquired)
                            sigletonSemaphore.Release();//处理完成之后释放信号
                    }
                }
                return instance;
            }          
        }

        /// <summary>
        /// MapPath prepends this as plain text, so it must carry its own trailing separator.
        /// </summary>
        public string FilePrefix { get; set; }

        private List<StoreInfo> _storeinfos;//店铺信息

        private List<FloorInfo> _floorInfos;//楼层信息

        private List<MapUnitInfo> _mapInfos;//导航信息

        public string RouteFile
        {
            get
            {
                return _routeFile;
            }
        }
        /// <summary>
        /// Stays empty until InitializeMapData sets it; NavigationMap opens this file and reads one
        /// slice of it per target, using the point's PathIndex and PathLength.
        /// </summary>
        private string _routeFile = "";//路线文件

        public bool IsInitialized
        {
            get
            {
                // True only after InitializeStoreData and InitializeMapData have both assigned
                // non-null lists.
                if (_storeinfos != null && _floorInfos != null && _mapInfos != null)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// 设置店铺信息
        /// </summary>
        /// <param name="storeFile">包括 store.d 的路径</param>
        public void InitializeStoreData(string storeFile)
        {
            // A blank argument returns at once and keeps any earlier store list. The argument is a
            // directory, and store.d is appended to it.
            if (string.IsNullOrWhiteSpace(storeFile)) return;

            //根据storeFile，从文件中读取数据
            //转换数据为 泛型 List<StoreInfo> 格式
            //赋值给变量 _storeinfos
            string json = File.ReadAllText(Path.Combine(storeFile, "store.d"));
            // Expects a JSON array of StoreInfo; a missing file or bad JSON throws before
            // assignment, leaving the old list in place.
            _storeinfos = JsonHelper.DeserializeObject<List<StoreInfo>>(json);
        }

        /// <summary>
        /// 初始化地图数据
        /// </summary>
        /// <param name="mapDirectory">包括 floor.d,location.i,route.i 的路径</param>
        public void InitializeMapData(string mapDirectory)
        {
            if (string.IsNullOrWhiteSpace(mapDirectory)) return;
            //根据mapDirectory，从文件中读取数据
            //转换数据为 泛型 List<FloorInfo> 格式
            //赋值给变量 _floorInfos
            //赋值给变量 _routeFile
            //解析选择文件，生成地图目标节点数据
            //赋值给变量 _mapInfos
            string json = File.ReadAllText(Path.Combine(mapDirectory, "floor.d"));
            // The floor list is assigned before location.i is read, so a later failure there still
            // leaves this new floor list set.
            _floorInfos = JsonHelper.DeserializeObject<List<FloorInfo>>(json);

            // The point list is replaced before parsing, so an error partway through leaves it
            // holding only the lines read so far.
            _mapInfos = new List<MapUnitInfo>();
            // Only the path is kept here; route.i is read on demand, one target at a time.
            _routeFile = Path.Combine(mapDirectory, "route.i");

            var locations = File.ReadAllLines(Path.Combine(mapDirectory, "location.i"), Encoding.UTF8);
            foreach (var line in locations)
            {
                MapUnitInfo mapUnit = new MapUnitInfo();
                // Each line is Mark|Floor|X|Y|PathIndex|PathLength; "S101-1F|1F|320|180|0|64"
                // gives a point at (320,180) whose route is the 64 characters at offset 0 of
                // route.i. A blank line, fewer than six fields or a non-integer in the last four
                // throws.
                string[] fields = line.Split('|');
                mapUnit.Mark = fields[0];
                mapUnit.Floor = fields[1];
                mapUnit.LocationX = int.Parse(fields[2]);
                mapUnit.LocationY = int.Parse(fields[3]);
                mapUnit.PathIndex = int.Parse(fields[4]);
                mapUnit.PathLength = int.Parse(fields[5]);
                _mapInfos.Add(mapUnit);
            }
        }


        /// <summary>
        /// 获取店铺列表
        /// </summary>
        public List<StoreInfo> StoreInfos
        {
            get
            {
                return _storeinfos;
            }
        }

        /// <summary>
        /// 根据店铺编号获取店铺信息，没有获取到将返回为空
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public StoreInfo StoreInfoWithNum(string num)
        {
            // Requires InitializeStoreData. If codes repeat, the first store in file order wins,
            // and no match gives null.
            var list = _storeinfos.Where(s => s.Code == num).ToList();
            if (list != null && list.Count > 0)
            {
                return list[0];
            }
            return null;
        }

        /// <summary>
        /// 据店铺拼音首字母获取店铺，没有获取到，将返回空列表
        /// </summary>
        /// <param name="top"></param>
        /// <returns></returns>
        public List<StoreInfo> StoreInfoWithTop(string top)
        {
            // Case-insensitive prefix test on Pinyin: top "AB" matches "abcd" but not "cabd". An
            // empty top matches every store, because IndexOf of an empty string is 0.
            return _storeinfos.Where(s => s.Pinyin.ToLower().IndexOf(top.ToLower()) == 0).ToList();
        }


        /// <summary>
        /// 根据楼层名称获取店铺
        /// </summary>
        /// <param name="floor"></param>
        /// <returns></returns>
        public List<StoreInfo> StoreInfoWithFloor(string floor)
        {
            // Exact, case-sensitive match on Floor.
            return _storeinfos.Where(s => s.Floor == floor).ToList();
        }

        /// <summary>
        /// 根据条件寻找店铺
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="type">类型</param>
        /// <returns></returns>
        public List<StoreInfo> StoreInfoWithQuery(string name, string type)
        {
            // A blank name matches every name; otherwise Name must contain the text
            // (case-sensitive). Type must equal type exactly either way.
            return _storeinfos.Where(s => (string.IsNullOrWhiteSpace(name) || s.Name.IndexOf(name) >= 0) && s.Type == type).ToList();
        }

        /// <summary>
        /// 根据名称获取店铺列表
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public List<StoreInfo> StoreInfoWithName(string name)
        {
            // A blank name returns all stores; otherwise this is a case-sensitive substring match
            // on Name.
            return _storeinfos.Where(s => string.IsNullOrWhiteSpace(name) || s.Name.IndexOf(name) >= 0).ToList();
        }

        /// <summary>
        /// 根据楼层编号获取楼层信息
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public FloorInfo FloorInfoWithNum(string num)
        {
            // Requires InitializeMapData; returns the first floor whose Num equals num, or null.
            var list = _floorInfos.Where(s => s.Num == num).ToList();
            if (list != null && list.Count > 0)
                return list[0];
            else
                return null;
        }


        /// <summary>
        /// 根据唯一标识获取地图信息
        /// </summary>
        /// <param name="mark"></param>
        /// <returns></returns>
        public MapUnitInfo MapUnitInfoWithNum(string mark)
        {
            // Marks are compared exactly; the first match wins, and null is returned when none
            // exists.
            var list = _mapInfos.Where(s => s.Mark == mark).ToList();
            if (list != null && list.Count > 0)
                return list[0];
            else
                return null;
        }

        
        /// <summary>
        /// 获取当前位置信息
        /// </summary>
        public MapUnitInfo Location
        {
            get
            {
                // Cached after the first successful lookup of the "Location" mark. A null result
                // is not cached, so every access retries until such a point is loaded.
                if (_location == null)
                {
                    _location = MapUnitInfoWithNum("Location");
                }
                return _location;
            }
        }
        private MapUnitInfo _location;//当前位置信息

        /// <summary>
        /// 获取当前洗手间
        /// </summary>
        public MapUnitInfo WashRoom
        {
            get
            {
                // Same lazy, retry-on-null lookup as Location, for the "Washroom" mark.
                if (_washroom == null)
                {
                    _washroom = MapUnitInfoWithNum("Washroom");
                }
                return _washroom;
            }
        }
        private MapUnitInfo _washroom;//洗手间信息

        /// <summary>
        /// 获取当前育婴室
        /// </summary>
        public MapUnitInfo YuYingShi
        {
            get
            {
                // Same lazy lookup, for the "Yuyingshi" mark.
                if (_yuyingshi == null)
                {
                    _yuyingshi = MapUnitInfoWithNum("Yuyingshi");
                }
                return _yuyingshi;
            }
        }
        private MapUnitInfo _yuyingshi;//育婴室


        /// <summary>
        /// 获取地图缩放参数
        /// </summary>
        public double Scle
        {
            get
            {
                return _scle;
            }
        }
        /// <summary>
        /// Factor from floor-bitmap pixels to panel units; it is 0 until ComputeDx runs.
        /// </summary>
        private double _scle;//地图缩放距离

        /// <summary>
        /// 获取地图偏移距离
        /// </summary>
        public double DxX
        {
            get
            {
                return _dxX;
            }
        }
        /// <summary>
        /// Horizontal margin that centres the scaled bitmap in the panel.
        /// </summary>
        private double _dxX;//地图偏移距离

        /// <summary>
        /// 获取地图偏移距离
        /// </summary>
        public double DxY
        {
            get
            {
                return _dxY;
            }
        }
        private double _dxY;//地图偏移距离

        /// <summary>
        /// 计算地图缩放距离和偏移距离
        /// </summary>
        /// <param name="ActualWidth">显示框宽度</param>
        /// <param name="ActualHeight">显示框高度</param>
        /// <param name="bmpWidth">地图的宽度</param>
        /// <param name="bmpHeight">地图的高度</param>
        public void ComputeDx(double ActualWidth, double ActualHeight, int bmpWidth, int bmpHeight)
        {
            // Takes the smaller of the two ratios so the whole bitmap fits, as the map image's
            // Uniform stretch does. Example: panel 800x600 and bitmap 1000x500 give ratios 0.8 and
            // 1.2, so the scale is 0.8, dxX is (800-800)/2 = 0 and dxY is (600-400)/2 = 100. The
            // division is floating point, so a zero bitmap size yields Infinity or NaN rather than
            // an exception.
            var widthRatio = ActualWidth / bmpWidth;
            var heightRatio = ActualHeight / bmpHeight;
            //地图缩放距离
            _scle = widthRatio > heightRatio ? heightRatio : widthRatio;
            //地图偏移距离
            _dxX = (ActualWidth - bmpWidth * Scle) / 2;
            _dxY = (ActualHeight - bmpHeight * Scle) / 2;
            // Nothing shown here ever clears this flag; Scle, DxX and DxY simply keep the values
            // from the latest call.
            _isCompute = true;
        }

        /// <summary>
        /// 获取是否计算偏移量
        /// </summary>
        public bool IsCompute
        {
            get
            {
                return _isCompute;
            }
        }
        private bool _isCompute;

        /// <summary>
        /// 转换文件路径
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string MapPath(string path)
        {
            // A path naming an existing file or directory is returned unchanged. Anything else
            // gets FilePrefix joined on with no separator, so prefix "res/" and "a.png" give
            // "res/a.png". A null FilePrefix acts as empty in the concatenation.
            if (File.Exists(path) || Directory.Exists(path))
                return path;
            return FilePrefix + path;
        }

    }
}
