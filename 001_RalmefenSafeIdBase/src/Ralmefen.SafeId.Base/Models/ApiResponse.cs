/*
 * Generic envelope that pairs a numeric code and an error message with a typed payload.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public class ApiResponse<T>
    {
        public int Code { get; set; }
        public string ErrorMessage { get; set; }
        public T Data { get; set; }
    }
}
