/*
 * Holds the workspace's shared services. It passes the given application, net service, resource
 * manager and logger through unchanged, with no null checks; Program passes a null logger. It
 * always creates its own AngleMeasurer, so a caller cannot supply a different one. The private
 * setters fix every value after construction.
 */
using CYTELOR.Entity;
using CYTELOR.Interface;

namespace CYTELOR.Runtime
{
    /// <summary>
    /// 工作区运行时：应用程序、网络服务、资源管理、日志与角度测量
    /// </summary>
    public class WorkspaceRuntime : IWorkspaceRuntime
    {
        public NTApplication Application { get; private set; }

        public INetService NetService { get; private set; }

        public IResourceManager ResourceManager { get; private set; }

        public ILogger Logger { get; private set; }

        public IAngleMeasurer AngleMeasurer { get; private set; }

        public WorkspaceRuntime(NTApplication application, INetService netService, IResourceManager resourceManager, ILogger logger)
        {
            Application = application;
            NetService = netService;
            ResourceManager = resourceManager;
            Logger = logger;
            AngleMeasurer = new AngleMeasurer();
        }
    }
}
