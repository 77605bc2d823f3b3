using System.Collections.Generic;

namespace RendaDex.Media.Model.Other
{
    /// <summary>A table to show: titles, a note, the column headers and the rows of cell texts.</summary>
    public class SWDataTableModel
    {
        public string MainTitle { get; set; }

        public string SubTitle { get; set; }

        public string Notes { get; set; }

        public List<string> Columns { get; set; }

        public List<List<string>> Rows { get; set; }
    }
}
