using System.Data;

namespace JalviNo.eShop.PosModel
{
    /// <summary>
    /// Two tables posted together, e.g. a sale's lines and its payments.
    /// </summary>
    public class TwoDataTableDto
    {
        public DataTable dataTableOne { get; set; }

        public DataTable dataTableTwo { get; set; }
    }
}
