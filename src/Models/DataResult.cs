/*
 * Wraps every JSON reply as data, result and msg; opt-in serialization writes only these three
 * attributed members.
 */
using Newtonsoft.Json;

namespace backManament_aspnet.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DataResult<T> where T : class
    {
        public DataResult(T data)
        {
            this.data = data;
        }

        public DataResult()
        {

        }

        [JsonProperty(PropertyName = "data")]
        public T Data { get => data; internal set => data = value; }

        [JsonProperty(PropertyName = "result")]
        public bool Result { get => result; internal set => result = value; }

        [JsonProperty(PropertyName = "msg")]
        public string Message { get; internal set; }

        /// <summary>
        /// Result starts true, so a reply counts as successful unless code sets it to false.
        /// </summary>
        private bool result = true;
        private T data;
       
    }
}
