/*
 * Layout kinds numbered from 1 and stored as uint; qBlock.FType holds one of them.
 */
namespace QueueMode
{
    /// <summary>
    /// 排版类型
    /// </summary>
    public enum Format_Type : uint
    {
        Call = 1,
        Free = 2,
        Pause = 3,
        Work = 4,
        Wait = 5
    }
}
