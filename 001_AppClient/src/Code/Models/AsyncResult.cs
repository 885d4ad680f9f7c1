/*
 * Bundles a success flag, an error string and an untyped object payload that callers must cast
 * back.
 */
namespace AppClient.Code.Models
{
    public class AsyncResult
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public object Data { get; set; }
    }
}
