using System;
using System.Collections.Generic;

namespace RendaDex.Media.Model.AdData
{
    /// <summary>An advertisement list: its ads and when it was last changed.</summary>
    public class AdListSendModel
    {
        public string Id { get; set; }

        public List<AdSendModel> Items { get; set; }

        public DateTime UpdateTime { get; set; }
    }
}
