/*
 * Lists the operations every print preview supports, from loading queued images through coin
 * entry, timeout and printing to printer and coin-acceptor faults. Callers can therefore drive any
 * preview style through one type.
 */
using System.Collections.Generic;

using System.Windows.Controls;

namespace RendaDex.Media.PlayerComponent.Controls.WeiXin
{
    public abstract class BasePreview : UserControl
    {
        public abstract void FinishCurrentTask();

        public abstract void ShowPrintError();

        public abstract void AddTaskLoading();

        public abstract void InputCoinTask();
        public abstract void InputCoinTimeout();
        public abstract void StartPrintTask();
        public abstract void CoinMachineError();
        public abstract void InitializeImage(IList<string> images);
    }
}
