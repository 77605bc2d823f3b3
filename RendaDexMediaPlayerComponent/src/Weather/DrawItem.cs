using System.Drawing;

namespace RendaDex.Media.PlayerComponent.Weather
{
    /// <summary>
    /// 绘图 用
    /// </summary>
    public class DrawItem
    {
        /// <summary>
        /// 绘图属性
        /// 1 图片
        /// 2 文本
        /// </summary>
        public int type = 0;

        public int size = 0;

        /// <summary>
        /// 绘图文本
        /// </summary>
        public string text = "";

        /// <summary>
        /// 绘图颜色 默认白色
        /// </summary>
        public Color color = Color.White;

        /// <summary>
        /// 绘图图片
        /// </summary>
        public Bitmap bitmap = null;

        /// <summary>
        /// 图形位置
        /// </summary>
        public Rectangle rect;
    }

}
