namespace EVMETOR.UpgradeTool
{
    /// <summary>
    ///升级方式如下：
    /// </summary>
    public enum UpgradeMode
    {
        /// <summary>
        /// 极速升级
        /// </summary>
        HIGHT_SPEED = 0,
        /// <summary>
        /// 普速升级
        /// </summary>
        NORMAL_SPEED = 1
    }
}
