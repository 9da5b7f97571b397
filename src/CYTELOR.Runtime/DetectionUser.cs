/*
 * Holds a tester's record. The JsonProperty names are used both when NetService reads the tester
 * service's "user" object with ToObject and when SerializeToJSON writes the record, so the same
 * camelCase names apply in both directions.
 */
using Newtonsoft.Json;

using CYTELOR.Interface;

namespace CYTELOR.Runtime
{
    /// <summary>
    /// 检测用户(测试者)
    /// </summary>
    public class DetectionUser : IDetectionUser
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("realName")]
        public string RealName { get; set; }

        [JsonProperty("gender")]
        public string Gender { get; set; }

        [JsonProperty("birthday")]
        public string Birthday { get; set; }

        [JsonProperty("cardID")]
        public string CardID { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        /// <summary>
        /// Newtonsoft's default settings write unset properties as JSON null rather than leaving
        /// them out.
        /// </summary>
        public string SerializeToJSON()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
