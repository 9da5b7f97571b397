/*
 * Contracts for a file cloud. Files are uploaded from a path or from bytes and downloaded to
 * bytes, each call keyed and scoped by EFileScope. A certificate reports whether it has expired
 * and holds an update callback. NetService.DownloadResourceFile forwards to DownloadFile.
 */
namespace CYTELOR.Interface
{
    /// <summary>
    /// 文件的存放范围
    /// </summary>
    public enum EFileScope
    {
        EFS_Cache,
        LocalOrStorage
    }

    /// <summary>
    /// 授权证书更新
    /// </summary>
    public delegate void AuthorityCertificateUpdate(IAuthorityCertificate authorityCertificate);

    /// <summary>
    /// 云存储的授权证书
    /// </summary>
    public interface IAuthorityCertificate
    {
        bool IsCertificateExpired { get; }

        /// <summary>
        /// This is a settable delegate property rather than an event, so assigning it replaces any
        /// handler set earlier.
        /// </summary>
        AuthorityCertificateUpdate UpdateAuthorityCertificate { get; set; }
    }

    /// <summary>
    /// 文件云服务
    /// </summary>
    public interface IFileCloudService
    {
        void UploadFile(string key, string filePath, EFileScope fileScope);

        void UploadFile(string key, byte[] fileData, EFileScope fileScope);

        void DownloadFile(string key, out byte[] fileData, EFileScope fileScope);
    }
}
