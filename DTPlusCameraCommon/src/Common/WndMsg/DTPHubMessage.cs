/*
 * Newtonsoft.Json shape for parameters received through Messenger. Both path properties stay empty
 * strings when the JSON omits them.
 */
using Newtonsoft.Json;

namespace DTPlusCameraCommon.Common.WndMsg
{
    /// <summary>
    /// Messenger 経由で受け取った JSON 形式の henshu コマンドのパラメーター
    /// </summary>
    [JsonObject]
    public class DTPHubMessage
    {
        /// <summary>Messenger  への報告書ファイルのパス</summary>
        [JsonProperty("reportFullPath")]
        public string reportFullPath { get; set; } = "";
        /// <summary>Messenger からの指示書ファイルのパス</summary>
        [JsonProperty("commandResultFilePath")]
        public string commandResultFilePath { get; set; } = "";

        /// <summary>
        /// Nested JSON shape with a single boolean, which is false when the property is missing.
        /// </summary>
        [JsonObject]
        public class isReportOpenClass
        {
            [JsonProperty("isReportOpen")]
            public bool isReportOpen { get; set; }
        }
    }
}
