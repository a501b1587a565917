/*
 * Holds license data: LicenseInfoResp wraps a success flag and a message around one LicenseInfo
 * record of key, serial, product, version and branch fields.
 */
namespace EVMETOR.ESHOP5.PosApi
{
	public class LicenseInfoResp
	{
		public bool success { get; set; }

		public string message { get; set; }

		public LicenseInfo data { get; set; }
	}
	public class LicenseInfo
	{
		public string KeyId { get; set; }

		public string SerialNo { get; set; }

		public string ProductVerNo { get; set; }

		public string UserNum { get; set; }

		public int ProductId { get; set; }

		public string ProductName { get; set; }
		public string BranchFlag { get; set; }

		public string IdHq { get; set; }

		public string ElectronicScaleSqlVersion { get; set; }

		public string ProductDateVer { get; set; }

	}
}
