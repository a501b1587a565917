namespace EVMETOR.ISHOP4.WEBSERVICE
{
    /// <summary>
    /// Answer of a web-service call: Success when the work was done, IsError when it failed on an
    /// error rather than on a business rule, and a message.
    /// </summary>
    public class WSResponse
    {
        public bool Success { get; set; }

        public bool IsError { get; set; }

        public string Message { get; set; }
    }
}
