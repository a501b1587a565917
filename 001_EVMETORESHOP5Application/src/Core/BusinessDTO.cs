namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// Base of the header DTOs of business sheets.
    /// </summary>
    public class BaseBusinessMasterDTO
    {
    }

    /// <summary>
    /// Base of the line DTOs of business sheets.
    /// </summary>
    public class BaseBusinessDetailDTO
    {
    }

    /// <summary>
    /// Quantity of a sheet line per barcode, for sheets whose barcodes carry no colour or size.
    /// </summary>
    public class BaseBarcodeQtyDTO
    {
    }
}
