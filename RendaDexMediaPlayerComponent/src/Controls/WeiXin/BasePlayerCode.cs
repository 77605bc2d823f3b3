/*
 * Base for controls that show a print code: Model carries the font styling, and CodeText is
 * write-only for pushing the code in.
 */
using RendaDex.Media.Model.Other;

using System.Windows.Controls;

namespace RendaDex.Media.PlayerComponent.Controls.WeiXin
{
    public abstract class BasePlayerCode : UserControl
    {
        public TextModel Model
        {
            get;
            set;
        }

        public abstract string CodeText
        {
            set;
        }
    }
}
