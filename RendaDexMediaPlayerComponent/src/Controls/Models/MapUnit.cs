namespace RendaDex.Media.PlayerComponent.Controls.Models
{
    /// <summary>
    /// 地图移动点
    /// </summary>
    public enum MapUnit
    {
        /// <summary>
        /// 店铺
        /// </summary>
        Shop,

        /// <summary>
        /// 银行
        /// </summary>
        Bank,

        /// <summary>
        /// 洗手间
        /// </summary>
        WashRoom,
        /// <summary>
        /// 育婴室
        /// </summary>
        YuYingShi
    }
}
