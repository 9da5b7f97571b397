/*
 * Gives the packager the workspace runtime and reads the angle and angle-filter definitions as
 * JSON from one data folder. Nothing is cached: each Read call opens and parses its file again, so
 * edits to the files show up on the next call.
 */
using System.IO;

using Newtonsoft.Json;

using CYTELOR.Entity.NTAngleFilter;
using CYTELOR.Interface;

namespace CYTELOR.Runtime
{
    /// <summary>
    /// 打包器的持有者：工作区运行时，及数据目录中的角度定义(AngleDefination.json)与角度过滤定义(AngleFilterDefination.json)
    /// </summary>
    public class PackagerHolder : IPackagerHolder
    {
        /// <summary>
        /// The folder is not checked when stored. A missing folder or file shows up only when a
        /// Read method runs, as an exception from File.ReadAllText, and a null folder path makes
        /// Path.Combine throw.
        /// </summary>
        private string _dataFolderPath = null;

        public IWorkspaceRuntime WorkspaceRuntime { get; private set; }

        /// <summary>
        /// 类构造函数
        /// </summary>
        /// <param name="workspaceRuntime">工作区运行时</param>
        /// <param name="dataFolderPath">定义文件所在目录，随程序发布的为输出目录下的Data</param>
        public PackagerHolder(IWorkspaceRuntime workspaceRuntime, string dataFolderPath)
        {
            WorkspaceRuntime = workspaceRuntime;
            _dataFolderPath = dataFolderPath;
        }

        public void ReadAngleDefination(out NTAngleDefination angleDefination)
        {
            // A file whose JSON text is null yields a null definition rather than an exception.
            angleDefination = JsonConvert.DeserializeObject<NTAngleDefination>(File.ReadAllText(Path.Combine(_dataFolderPath, "AngleDefination.json")));
        }

        public void ReadAngleFilterDefination(out NTAngleFilterDefination angleFilterDefination)
        {
            angleFilterDefination = JsonConvert.DeserializeObject<NTAngleFilterDefination>(File.ReadAllText(Path.Combine(_dataFolderPath, "AngleFilterDefination.json")));
        }
    }
}
