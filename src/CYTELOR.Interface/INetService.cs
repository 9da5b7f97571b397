/*
 * Contracts for the network side: INetService fetches resource files and looks up or registers
 * testers for a scene; IAdManager is initialized with a logger and an INetService and then loads
 * ad descriptions; IDetectionUser turns a tester into JSON.
 */
using System.Collections.Generic;

using CYTELOR.Entity.NTAds;

namespace CYTELOR.Interface
{
    /// <summary>
    /// 网络服务
    /// </summary>
    public interface INetService
    {
        ILogger Logger { get; }

        /// <summary>
        /// 下载资源文件
        /// </summary>
        void DownloadResourceFile(string key, ref byte[] fileData, EFileScope fileScope);

        /// <summary>
        /// 按用户关键数据查询测试者，不存在时返回true且用户与消息为空
        /// </summary>
        bool QueryTesterInfoByUserKeyDatas(Dictionary<string, string> userKeyDatas, IScene scene, out IDetectionUser detectionUser, out string message);

        /// <summary>
        /// 注册测试者，被拒绝时用户为空并给出消息
        /// </summary>
        bool RegistTester(Dictionary<string, object> testerDatas, IScene scene, out IDetectionUser detectionUser, out string message);
    }

    /// <summary>
    /// 广告管理
    /// </summary>
    public interface IAdManager
    {
        void Initialize(ILogger logger, INetService netService);

        /// <summary>
        /// AdManagerTests shows the map keyed by each page's Source: downloaded media map to a
        /// local path, and a relative source maps to itself.
        /// </summary>
        bool LoadAdDescription(string scene, string regcode, out NTAdDescription adDescription, out Dictionary<string, string> cachedAdSourceFile);
    }

    /// <summary>
    /// 检测用户
    /// </summary>
    public interface IDetectionUser
    {
        string SerializeToJSON();
    }
}
