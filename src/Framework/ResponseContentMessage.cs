/*
 * Holds an error message string for a service response.
 */
namespace PELSALIA.Framework.Models.Services
{
    public class ResponseContentMessage<T>
    {
        public string ErrorMessage { get; set; }
    }
}
