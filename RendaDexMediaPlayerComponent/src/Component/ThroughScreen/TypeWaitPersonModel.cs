/*
 * One table row's data; TableCellTemplateSelector's templates bind TypeName, Next, Queue, Name and
 * WaitCount by name, one-way.
 */
using System.Collections.Generic;

namespace RendaDex.Media.PlayerComponent.Component.ThroughScreen
{
    public class TypeWaitPersonModel
    {
        protected int x, y;

        /// <summary>
        /// 业务类型
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// 当前办理业务
        /// </summary>
        public string Queue { get; set; }

        /// <summary>
        /// 窗口
        /// </summary>
        public string Name { get; set; }

        public string Next { get; set; }

        public int WaitCount { get; set; }
    }
}
