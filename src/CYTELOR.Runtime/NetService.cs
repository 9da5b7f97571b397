/*
 * Provides two network paths. Resource files are read through the file cloud service given to the
 * constructor. Tester registration and queries are posted as URL-encoded forms to the tester
 * service base URL followed by "/tester/" and the action. Both tester methods go through
 * PostTesterForm, which reads the JSON answer into a DetectionUser and reports success only when
 * the answer carries no message. Exceptions from the request are logged when a logger exists and
 * come back as the message. All three fields are set only in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Newtonsoft.Json.Linq;

using CYTELOR.Helper;
using CYTELOR.Interface;

namespace CYTELOR.Runtime
{
    /// <summary>
    /// 网络服务：资源文件取自文件云服务，测试者信息取自测试者服务
    /// </summary>
    public class NetService : INetService
    {
        #region 字段与属性

        private ILogger _logger = null;
        private IFileCloudService _fileCloudService = null;
        private string _testerServiceURL = null;

        /// <summary>
        /// 日志
        /// </summary>
        public ILogger Logger
        {
            get { return _logger; }
        }

        #endregion

        #region 构造函数

        /// <summary>
        /// 类构造函数
        /// </summary>
        /// <param name="logger">日志</param>
        /// <param name="fileCloudService">资源文件所在的文件云服务</param>
        /// <param name="testerServiceURL">测试者服务的基地址(设置项)</param>
        public NetService(ILogger logger, IFileCloudService fileCloudService, string testerServiceURL)
        {
            _logger = logger;
            _fileCloudService = fileCloudService;
            _testerServiceURL = testerServiceURL;
        }

        #endregion

        #region INetService

        /// <summary>
        /// Without a file cloud service, fileData keeps whatever the caller passed in, which a ref
        /// parameter allows and an out parameter would not.
        /// </summary>
        public void DownloadResourceFile(string key, ref byte[] fileData, EFileScope fileScope)
        {
            if (_fileCloudService != null)
            {
                _fileCloudService.DownloadFile(key, out fileData, fileScope);
            }
        }

        public bool QueryTesterInfoByUserKeyDatas(Dictionary<string, string> userKeyDatas, IScene scene, out IDetectionUser detectionUser, out string message)
        {
            return PostTesterForm("query", userKeyDatas, scene, out detectionUser, out message);
        }

        public bool RegistTester(Dictionary<string, object> testerDatas, IScene scene, out IDetectionUser detectionUser, out string message)
        {
            // Each value becomes a string through Convert.ToString. For example, 42 becomes "42",
            // null becomes "", and dates and numbers follow the current culture. A null
            // testerDatas throws here, outside PostTesterForm's try.
            return PostTesterForm("regist", testerDatas.ToDictionary(x => x.Key, x => Convert.ToString(x.Value)), scene, out detectionUser, out message);
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 向测试者服务提交表单；应答为 {"user": {...} 或 null, "message": 拒绝原因}
        /// </summary>
        private bool PostTesterForm(string action, Dictionary<string, string> datas, IScene scene, out IDetectionUser detectionUser, out string message)
        {
            // Both outs are cleared first, so every return path, including the catch, leaves them
            // defined.
            detectionUser = null;
            message = null;

            var form = new HttpClientHelper.HttpClientFormUrlEncodedContent();
            foreach (var data in datas)
            {
                form.AddNameValuePairContent(data.Key, data.Value);
            }
            if (scene != null)
            {
                form.AddNameValuePairContent("scene", scene.Name);
            }

            // Only the URL, the request and the parsing sit inside the try; building the form is
            // outside it.
            try
            {
                // TrimEnd means a base URL ending in any number of slashes gets exactly one before
                // "tester". A null base URL throws here, and the catch turns that into a false
                // result.
                var url = _testerServiceURL.TrimEnd('/') + "/tester/" + action;
                // The reply bytes are decoded as UTF-8. A body that is not a JSON object makes
                // Parse throw, which lands in the catch.
                var answer = JObject.Parse(Encoding.UTF8.GetString(HttpClientHelper.Instance.ExecutePostFormUrlEncodedContent(url, null, form)));
                // The message is null when it is missing or is JSON null.
                message = answer.Value<string>("message");
                // An absent or JSON-null "user" is not a JObject, so detectionUser stays null.
                var user = answer["user"] as JObject;
                if (user != null)
                {
                    detectionUser = user.ToObject<DetectionUser>();
                }
                // Success depends only on the message. For example, {"user": null, "message":
                // null} returns true with a null user, while a user sent alongside a message
                // returns false but is still handed back.
                return message == null;
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.WriteException(ex);
                }
                // GetBaseException gives the innermost exception, so the caller sees the root
                // cause's message.
                message = ex.GetBaseException().Message;
                return false;
            }
        }

        #endregion
    }
}
