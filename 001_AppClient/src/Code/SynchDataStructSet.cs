/*
 * Event argument types for sync results: one carries returned data, the other an error message.
 */
using AppClient.Code.Common;
using AppClient.Code.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AppClient.Code
{
    public class SynchDataSuccessEventArgs
    {
        public object data;
    }
    public class SynchDataErrorEventArgs
    {
        public string Error = string.Empty;
    }
}
