namespace RendaDex.Media.PlayerComponent.Util
{
    public class WeixinTaskType
    {
        /// <summary>
        /// 打印完成
        /// </summary>
         public const int PRINTFINISH = 0;
        /// <summary>
        /// 打印失败
        /// </summary>
         public const int PRINTERROR = 1;
        /// <summary>
        /// 微信二维码任务加任务成功
        /// </summary>
         public const int ADDTASK = 2;
        /// <summary>
        /// 加任务
        /// </summary>
         public const int ADDTASKLODING = 3;
         /// <summary>
         /// 投币中
         /// </summary>
         public const int InputCoin = 4;
         /// <summary>
         /// 投币超时
         /// </summary>
         public const int InputCoinTimeout = 5;
         /// <summary>
         /// 投币完成
         /// </summary>
         public const int FinishedInputCoin = 6;
         /// <summary>
         /// 一次选择多个任务
         /// </summary>
         public const int MoreOneTask = 7;

         public const int CoinMachineError = 8;
    }
}
