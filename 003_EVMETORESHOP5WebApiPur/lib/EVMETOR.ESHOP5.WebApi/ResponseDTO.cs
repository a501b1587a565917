using System.Collections.Generic;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// The answer of an action: success (true unless the action sets it false), a message, and
    /// the field the client should focus.
    /// </summary>
    public class BaseResponseDTO
    {
        public BaseResponseDTO()
        {
            success = true;
        }

        public bool success { get; set; }

        public string message { get; set; }

        public FocusHelper focus { get; set; }
    }

    /// <summary>
    /// The field of the client's form to focus, e.g. "F" when the user must confirm to go on.
    /// </summary>
    public class FocusHelper
    {
        public string field { get; set; }
    }

    /// <summary>
    /// One object as data.
    /// </summary>
    public class QueryOneResponseDTO<T> : BaseResponseDTO
    {
        public T data { get; set; }
    }

    /// <summary>
    /// Rows of a grid (never null) and the number of rows before paging.
    /// </summary>
    public class GridResponseDTO<T> : BaseResponseDTO
    {
        public GridResponseDTO()
        {
            rows = new List<T>();
        }

        public List<T> rows { get; set; }

        public int total { get; set; }
    }

    /// <summary>
    /// An exported file, as its path relative to the site root.
    /// </summary>
    public class ExportResponseDTO : BaseResponseDTO
    {
        public string filePath { get; set; }
    }

    /// <summary>
    /// The answer of approving sheets.
    /// </summary>
    public class ApproveSheetsResponseDTO : BaseResponseDTO
    {
    }
}
