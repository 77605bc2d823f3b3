namespace QueueMode
{
    /// <summary>
    /// 呼叫数据解析完成事件
    /// </summary>
    public delegate void CBPickCallDataEventHandler(ZXData data);

    /// <summary>
    /// 等待数据解析完成事件
    /// </summary>
    public delegate void CBPickWaitDataEventHandler(ZXData data);
}
