using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// A column of a report grid, per grid flag and operator (operId "" for every operator).
    /// </summary>
    public class t_sys_grid_column_setting
    {
        /// <summary>
        /// The grid, e.g. "RptDaysumAnalysis".
        /// </summary>
        [Key, Column(Order = 0)]
        public string flag { get; set; }

        [Key, Column(Order = 1)]
        public string operId { get; set; }

        /// <summary>
        /// The DTO property shown in the column.
        /// </summary>
        [Key, Column(Order = 2)]
        public string field { get; set; }

        public string title { get; set; }

        public int width { get; set; }

        public string align { get; set; }

        public string halign { get; set; }

        public string formatter { get; set; }

        public string editor { get; set; }

        public string sortable { get; set; }

        public string hidden { get; set; }

        public string checkbox { get; set; }

        public string isPrint { get; set; }

        public string styler { get; set; }

        /// <summary>
        /// Position on screen.
        /// </summary>
        public int orderIndex { get; set; }
    }
}
