namespace JalviNo.eShop.PosModel
{
    /// <summary>
    /// Answer of a POS call: its result, whether it succeeded and a message.
    /// </summary>
    public class ResponseDto<T>
    {
        public T Result { get; set; }

        public bool success { get; set; }

        public string message { get; set; }
    }
}
