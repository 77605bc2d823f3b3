using System.Collections.Generic;
using RendaDex.Media.Model.ProgramData;

namespace RendaDex.Media.Model.Other
{
    /// <summary>
    /// The play state of one element of the program, as the player reports it (GetPlayerState):
    /// the element's id and type, and one entry per item telling which item is playing.
    /// </summary>
    public class ElementStatus
    {
        public ElementStatus()
        {
            ProgramChildNodeAttrs = new List<ElementItemStatus>();
        }

        public string ID { get; set; }

        public string Typename { get; set; }

        public List<ElementItemStatus> ProgramChildNodeAttrs { get; set; }

        /// <summary>
        /// The status of a web element: its items are pages, whose address is the item's "url".
        /// </summary>
        public static ElementStatus Create_web(ElementData data)
        {
            ElementStatus status = new ElementStatus();
            status.ID = data["id"];
            status.Typename = data["type"];
            foreach (ItemData item in data.Items)
            {
                status.ProgramChildNodeAttrs.Add(new ElementItemStatus
                {
                    ID = item["id"],
                    Src = item["url"],
                    Status = "WAITING"
                });
            }
            return status;
        }
    }
}
