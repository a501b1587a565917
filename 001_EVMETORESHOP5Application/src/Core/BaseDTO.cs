using System;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// Base of the DTOs that the info services load and save.
    /// </summary>
    public class BaseEntityDTO
    {
    }

    /// <summary>
    /// Base of a report row: rn is the ROW_NUMBER of the paged query, level is 0 on the total row.
    /// </summary>
    public class BaseReportDTO
    {
        public long? rn { get; set; }

        public int? level { get; set; }
    }

    /// <summary>
    /// The total row of a report, its row count and the time the totals were taken.
    /// </summary>
    public class ReportSumDTO<T> where T : new()
    {
        public ReportSumDTO()
        {
            row = new T();
        }

        public int total { get; set; }

        public T row { get; set; }

        public DateTime time { get; set; }
    }

    /// <summary>
    /// The total row of a report whose columns are known only at run time; row stays null when
    /// there is nothing to sum.
    /// </summary>
    public class ReportDynamicSumDTO<T>
    {
        public int total { get; set; }

        public T row { get; set; }

        public DateTime time { get; set; }
    }
}
