/*
 * Contracts for resources and their manager. Every resource is identified by ResourceID. Text and
 * file resources add a value or a path, while the bytes, icon and bitmap kinds declare nothing
 * beyond the ID. The manager gives text for the current language by ID, and passes itself to each
 * observer registered through RegistOneObserver when it notifies.
 */
namespace CYTELOR.Interface
{
    /// <summary>
    /// 资源
    /// </summary>
    public interface IResource
    {
        string ResourceID { get; }
    }

    public interface ITextResource : IResource
    {
        string Value { get; }
    }

    public interface IFileResource : IResource
    {
        string FilePath { get; }
    }

    public interface IBytesResource : IResource
    {
    }

    public interface IIconImageResource : IResource
    {
    }

    public interface IBitmapImageResource : IResource
    {
    }

    /// <summary>
    /// 资源管理
    /// </summary>
    public interface IResourceManager
    {
        /// <summary>
        /// 当前语言的资源文本
        /// </summary>
        string this[string resourceID] { get; }

        void RegistOneObserver(IResourceManagerObserver resourceManagerObserver);
    }

    /// <summary>
    /// 资源管理的观察者
    /// </summary>
    public interface IResourceManagerObserver
    {
        void OnNotifiedWhenResourceManagerChanged(IResourceManager resourceManager);
    }
}
