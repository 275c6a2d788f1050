/*
 * Reply shapes that ApiClient parses: a single code and description pair, or an errors array of
 * such pairs.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Get.Plugins.STC.Qitaf.Dto
{
    public class BaseErrorResponse
    {
        [JsonProperty("errors")]
        public List<BaseResponse> Errors { get; set; }
    }

    public class BaseResponse
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
