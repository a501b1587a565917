namespace EVMETOR.ESHOP5.Domain.Bas.Contract
{
    /// <summary>
    /// Branches.
    /// </summary>
    public interface IBranchService
    {
        /// <summary>
        /// "1" when the branch's reports show supplier columns, otherwise another value.
        /// </summary>
        string GetIsSupVisible(string branchNo);
    }
}
