namespace RendaDex.Media.PlayerComponent.ElectronicMap
{
    /// <summary>
    /// 数据加载完成委托
    /// </summary>
    /// <param name="e"></param>
    public delegate void DataSourceFinishEventHandler(string e);
}
