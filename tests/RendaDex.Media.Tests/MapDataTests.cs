/*
 * Builds a small map data folder in a temporary directory and drives the MapDataProvider singleton
 * through it the way the map player does. The folder holds store and floor lists as JSON, route
 * text in route.i, and pipe-separated locations in location.i that index into that route text. The
 * test then checks store lookup by initial and by type, path building, location lookup by
 * area-and-floor key, reading one route by offset and length, and the scale and offsets that fit a
 * floor image into an 800×600 panel. The folder is deleted in finally.
 */
extern alias component;

using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using MapDataProvider = component::RendaDex.Media.PlayerComponent.Controls.ElectronicMap.MapDataProvider;

namespace RendaDex.Media.Tests
{
    public class MapDataTests
    {
        [Fact]
        public void The_map_finds_a_store_by_initial_and_the_route_and_floors_to_it_from_its_data_files()
        {
            // A fresh GUID-named folder keeps each run's files apart from earlier runs.
            string dir = Path.Combine(Path.GetTempPath(), "map-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "store.d"),
                    "[{\"Code\":\"S01\",\"Name\":\"Coffee\",\"Pinyin\":\"xbk\",\"Floor\":\"1F\",\"Type\":\"food\",\"Area\":\"101\",\"Logo\":\"logo/xbk.png\",\"Room\":\"room/xbk.jpg\",\"Describe\":\"coffee\"}," +
                    "{\"Code\":\"S02\",\"Name\":\"Burger\",\"Pinyin\":\"kxj\",\"Floor\":\"2F\",\"Type\":\"food\",\"Area\":\"202\"}," +
                    "{\"Code\":\"S03\",\"Name\":\"Phones\",\"Pinyin\":\"XM\",\"Floor\":\"2F\",\"Type\":\"shop\",\"Area\":\"201\",\"Logo\":\"logo/xm.png\"}]");
                File.WriteAllText(Path.Combine(dir, "floor.d"),
                    "[{\"Num\":\"1F\",\"Image\":\"map/1f.png\",\"Width\":1000,\"Height\":500},{\"Num\":\"2F\",\"Image\":\"map/2f.png\",\"Width\":400,\"Height\":600}]");
                // route.i holds every target's route one after the other; location.i points into it.
                string toS101 = "1F|100,200,320,180|", toS201 = "1F|100,200,500,250|2F|500,250,400,300|";
                File.WriteAllText(Path.Combine(dir, "route.i"), toS101 + toS201);
                // Each location line reads name|floor|X|Y|PathIndex|PathLength. For S201-2F the
                // index equals the length of the first route, so it points just past it into
                // route.i.
                File.WriteAllLines(Path.Combine(dir, "location.i"), new[]
                {
                    "Location|1F|100|200|0|0",
                    "S101-1F|1F|320|180|0|" + toS101.Length,
                    "S201-2F|2F|400|300|" + toS101.Length + "|" + toS201.Length,
                    "Washroom|2F|50|60|0|0",
                }, Encoding.UTF8);

                // ElectronicMapPlayer hands both data folders over when its data sources finish.
                MapDataProvider map = MapDataProvider.Instance;
                // FilePrefix ends with a separator so that MapPath can prepend it to relative
                // names such as logo/xm.png; that is what lets the result match Path.Combine.
                map.FilePrefix = dir + Path.DirectorySeparatorChar;
                map.InitializeMapData(dir);
                map.InitializeStoreData(dir);
                Assert.True(map.IsInitialized);

                // QueryPanelByName lists the stores of the pressed initial, whatever its case.
                Assert.Equal(new[] { "S01", "S03" }, map.StoreInfoWithTop("X").Select(s => s.Code));
                // A query by type alone lists the stores of that type.
                Assert.Equal(new[] { "S03" }, map.StoreInfoWithQuery("", "shop").Select(s => s.Code));

                // NavigationMap for the chosen store: its pictures, then its point on the map.
                var store = map.StoreInfoWithNum("S03");
                Assert.Equal(Path.Combine(dir, "logo/xm.png"), map.MapPath(store.Logo));
                // The key is S followed by Area, a dash and Floor, which for S03 gives S201-2F,
                // the third location line.
                var target = map.MapUnitInfoWithNum("S" + store.Area + "-" + store.Floor);
                Assert.Equal(400, target.LocationX);
                Assert.Equal(300, target.LocationY);
                using (var reader = File.OpenText(map.RouteFile))
                {
                    char[] chars = new char[target.PathLength];
                    // PathIndex is applied as a byte offset on the underlying stream; this lines
                    // up with the character count because the route text is all ASCII.
                    reader.BaseStream.Seek(target.PathIndex, SeekOrigin.Begin);
                    reader.Read(chars, 0, target.PathLength);
                    Assert.Equal(toS201, new string(chars));
                }

                // Each floor of the route is drawn on its own map image, fitted into the panel.
                var floor = map.FloorInfoWithNum("1F");
                Assert.Equal(Path.Combine(dir, "map/1f.png"), map.MapPath(floor.Image));
                // A panel of 800×600 and an image of 1000×500 give the smaller ratio, 0.8. The
                // scaled image is 800×400, so DxX is 0 and DxY is (600-400)/2 = 100.
                map.ComputeDx(800, 600, floor.Width, floor.Height);
                Assert.Equal(new[] { 0.8, 0, 100 }, new[] { map.Scle, map.DxX, map.DxY });
                floor = map.FloorInfoWithNum("2F");
                // An image of 400×600 gives ratios 2 and 1, so the scale is 1. DxX is (800-400)/2
                // = 200 and DxY is 0.
                map.ComputeDx(800, 600, floor.Width, floor.Height);
                Assert.Equal(new[] { 1, 200.0, 0 }, new[] { map.Scle, map.DxX, map.DxY });

                // Location and WashRoom come from the location lines named Location and Washroom.
                Assert.Equal("1F", map.Location.Floor);
                Assert.Equal(50, map.WashRoom.LocationX);
                // An unknown store code and an unknown location key both give null rather than
                // throwing.
                Assert.Null(map.StoreInfoWithNum("S99"));
                Assert.Null(map.MapUnitInfoWithNum("S999-1F"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
