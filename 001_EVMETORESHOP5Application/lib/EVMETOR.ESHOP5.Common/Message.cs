namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// User messages shared by the services and controllers.
    /// </summary>
    public static class Message
    {
        /// <summary>
        /// A required argument is missing; {0} is the argument's name.
        /// </summary>
        public const string ArgNull = "参数{0}不能为空！";
    }
}
