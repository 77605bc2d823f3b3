/*
 * Window states parsed from call messages; None (-1) marks wait-only data.
 */
namespace QueueMode
{
    /// <summary>
    /// 窗口状态
    /// </summary>
    public enum zx_State
    {
        None = -1,
        L = 0,
        E = 1,
        S = 2,
        W = 3
    }
}
