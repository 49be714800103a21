/*
 * The reply envelope from the update service, used for the activation check, the availability
 * check and the download. A reply counts as good only when success equals exactly "success".
 * LatestUpdate is 0 when absent.
 */
using Newtonsoft.Json;

namespace com.zenvolia.ygorules.Network
{
    public class UpdateResponse
    {
        [JsonProperty(PropertyName="success")]
        public string Success { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "latestUpdate")]
        public long LatestUpdate { get; set; }

        public UpdateSet Updates { get; set; }

        [JsonProperty(PropertyName = "Update")]
        public Update SingleUpdate { get; set; }

        public bool Activate { get; set; }

        public bool IsGoodResponse()
        {
            return this.Success == "success";
        }

        /// <summary>
        /// Returns the message only for an "error" status; any other status gives an empty string.
        /// </summary>
        public string GetErrorString()
        {
            if (this.Success == "error")
            {
                return this.Message;
            }
            else
            {
                return string.Empty;
            }
        }

        public static UpdateResponse DecodeResponse(string responseString)
        {
            return JsonConvert.DeserializeObject<UpdateResponse>(responseString);
        }
    }
}
