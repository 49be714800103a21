/*
 * Holds the database revision date, the progress ids for the main and YCS update channels, and an
 * activation flag stored as a number in which only 1 means activated. CheckActivation asks the web
 * service only while the flag is not 1 and sets it from the reply. It does not save the result.
 */
using System;
using System.Threading.Tasks;
using com.zenvolia.ygorules.Dependencies;
using com.zenvolia.ygorules.Network;
using System.Net.Http;

namespace com.zenvolia.ygorules.Data
{
    public class DatabaseInfo
    {
        public string DatabaseRevisionDate { get; set; }
        public long LatestUpdateRecordApplied { get; set; }
        public long LatestYcsUpdateRecordApplied { get; set; }
        public long Activated { get; set; }

        public bool IsActivated()
        {
            return Activated == 1;
        }

        public async Task CheckActivation()
        {
            using HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler());
            if (!IsActivated())
            {
                string response = await client.GetStringAsync(Shared.GetUrl("t=v"));
                string jsonString = response;
                UpdateResponse responseJson = Newtonsoft.Json.JsonConvert.DeserializeObject<UpdateResponse>(jsonString);
                // A bad reply or Activate set to false resets the flag to 0; otherwise it becomes
                // 1.
                if (!responseJson.IsGoodResponse() || !responseJson.Activate)
                    Activated = 0;
                else
                    Activated = 1;
            }
        }
    }
}
