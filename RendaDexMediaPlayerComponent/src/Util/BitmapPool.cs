/*
 * Caches WPF ImageSource objects in a static dictionary keyed by file path. It converts
 * System.Drawing images by encoding them to PNG in memory, and first scales down images over
 * 25,000,000 pixels through PictureZoom. If conversion throws, it caches a BitmapImage loaded
 * straight from the path instead. GetBitmap and both RegisterBitmap overloads return the cached
 * entry when the path is already present. RemoveBitmap and ClearAll evict entries, and
 * GetBitmapNew builds a frozen BitmapImage without touching the cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Media;
using System.Drawing.Imaging;
using System.IO;
using RendaDex.Media.Constant;

namespace RendaDex.Media.PlayerComponent.Util
{
    public class BitmapPool
    {
        /// <summary>
        /// Keys are the path strings exactly as passed, so one file reached through differently
        /// written paths is cached twice.
        /// </summary>
        private static Dictionary<string, ImageSource> Bitmaps;
        static BitmapPool()
        {
            Bitmaps = new Dictionary<string, ImageSource>();
        }

        public static ImageSource RegisterBitmap(string path, System.Drawing.Bitmap bmp)
        {
            ImageSource result = null;
            if (Bitmaps.Keys.Contains(path))
            {
                result = Bitmaps[path];
            }
            else
            {
                try
                {
                    MemoryStream stream = null;
                    // The threshold is on area, and zoom is the mean of 5000/width and
                    // 5000/height. For a 10000 x 5000 image (50,000,000 pixels), zoom is (0.5 + 1)
                    // / 2 = 0.75, which gives 7500 x 3750.
                    if (bmp.Size.Width * bmp.Size.Height > 25000000)
                    {
                        double zoom = (5000d / bmp.Size.Width + 5000d / bmp.Size.Height) / 2d;
                        stream = PictureZoom(bmp, zoom);
                    }
                    else
                    {
                        stream = new MemoryStream();
                        bmp.Save(stream, ImageFormat.Png);
                    }
                    ImageSourceConverter imageConverter = new ImageSourceConverter();
                    result = imageConverter.ConvertFrom(stream) as ImageSource;
                    Bitmaps.Add(path, result);
                }
                catch
                {
                    // The fallback lets WPF load the file from the path as a URI, and new
                    // Uri(path) needs an absolute path. The ImageBrush only holds the image; the
                    // bare ImageSource is what gets cached and returned.
                    System.Windows.Media.ImageBrush imageBrush = new System.Windows.Media.ImageBrush();
                    imageBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(path));
                    imageBrush.Stretch = Stretch.Fill;
                    Bitmaps.Add(path, imageBrush.ImageSource);
                    return imageBrush.ImageSource;
                }
            }
            return result;
        }

        public static ImageSource RegisterBitmap(string path)
        {
            ImageSource imgSource = null;
            if (Bitmaps.Keys.Contains(path))
            {
                imgSource = Bitmaps[path];
            }
            else
            {
                // A path that does not exist returns null and caches nothing, so a later call
                // checks the file again.
                if (File.Exists(path))
                {
                    // The using disposes the System.Drawing image after encoding, which releases
                    // the file that Image.FromFile keeps open.
                    using (Image bmp = Image.FromFile(path))
                    {
                        try
                        {
                            MemoryStream stream = null;
                            if (bmp.Size.Width * bmp.Size.Height > 25000000)
                            {
                                double zoom = (5000d / bmp.Size.Width + 5000d / bmp.Size.Height) / 2d;
                                stream = PictureZoom(bmp, zoom);
                            }
                            else
                            {
                                stream = new MemoryStream();
                                bmp.Save(stream, ImageFormat.Png);
                            }
                            ImageSourceConverter imageConverter = new ImageSourceConverter();
                            imgSource = imageConverter.ConvertFrom(stream) as ImageSource;
                            Bitmaps.Add(path, imgSource);
                        }
                        catch (Exception e)
                        {
                            // The error is logged, then the same path-based fallback as in the
                            // other overload runs.
                            NTrace.LogAppError("Player", e);
                            //修改文件损坏问题
                            System.Windows.Media.ImageBrush imageBrush = new System.Windows.Media.ImageBrush();
                            imageBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(path));
                            imageBrush.Stretch = Stretch.Fill;
                            Bitmaps.Add(path, imageBrush.ImageSource);
                            return imageBrush.ImageSource;
                        }
                    }
                }
            }
            return imgSource;
        }

        private static MemoryStream PictureZoom(System.Drawing.Image bitmap, double zoom)
        {
            MemoryStream stream = new MemoryStream();
            // The casts truncate, so 7500.9 becomes 7500. The whole source rectangle is drawn into
            // the full size of the new bitmap, so both axes scale by the same factor.
            int width = (int)(bitmap.Width * zoom);
            int height = (int)(bitmap.Height * zoom);
            using (Bitmap map = new Bitmap(width, height))
            {
                using (Graphics graphics = Graphics.FromImage(map))
                {
                    graphics.DrawImage(bitmap, new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), map.Size), new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), bitmap.Size), GraphicsUnit.Pixel);
                }
                map.Save(stream, ImageFormat.Png);
            }
            return stream;
        }

        public static ImageSource GetBitmap(string path)
        {
            ImageSource imgSource = null;
            // The cache check is repeated inside RegisterBitmap(path), so on a miss the file is
            // loaded and cached.
            if (Bitmaps.Keys.Contains(path))
            {
                imgSource = Bitmaps[path];
            }
            else
            {
                imgSource = RegisterBitmap(path);
            }
            return imgSource;
        }

        public static ImageSource GetBitmapNew(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    using (var image = Image.FromFile(path))
                    {
                        var bImage = new System.Windows.Media.Imaging.BitmapImage();

                        bImage.BeginInit();
                        // OnLoad reads the whole file during EndInit, so the bitmap keeps no hold
                        // on the file afterward.
                        bImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        bImage.UriSource = new Uri(path);

                        // Uses the same threshold and zoom as the cached path, but applies them as
                        // a decode size, so WPF never builds the full-size bitmap.
                        if (image.Size.Width * image.Size.Height > 25000000)
                        {
                            var zoom = (5000d / image.Size.Width + 5000d / image.Size.Height) / 2d;
                            int width = (int)(image.Width * zoom);
                            int height = (int)(image.Height * zoom);
                            bImage.DecodePixelWidth = width;
                            bImage.DecodePixelHeight = height;
                        }
                        
                        bImage.EndInit();
                        // Freezing lets the image be used from threads other than the one that
                        // created it. It is not added to the pool.
                        bImage.Freeze();
                        return bImage;
                    }
                }
                // A missing file or any load error returns null.
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static ImageSource RemoveBitmap(string path)
        {
            ImageSource imgSource = null;
            // Returns the evicted image, or null when the path was not cached.
            if (Bitmaps.Keys.Contains(path))
            {
                imgSource = Bitmaps[path];
                Bitmaps.Remove(path);
            }
            return imgSource;
        }

        public static void ClearAll()
        {
            try
            {
                // Drops every entry, then runs system_clear.FlushMemory; any exception from either
                // step is swallowed.
                lock (Bitmaps)
                {
                    Bitmaps.Clear();
                }
                system_clear.FlushMemory();
            }
            catch
            {
            }
        }
    }
}
