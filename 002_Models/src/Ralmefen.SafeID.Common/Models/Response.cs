/*
 * Generic envelope pairing Data of type T with an int ErrorCode and message.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public class Response<T>
    {
        public T Data { get; set; }

        public int ErrorCode { get; set; }

        public string ErrorMessage { get; set; }
    }
}
