/*
 * Contracts for scenes. A scene is known by its name. The manager keeps a default and a current
 * scene, finds scenes by name, adds or replaces them, and notifies observers that are registered
 * and can be removed again. A holder receives the current detection user. NetService sends a
 * non-null scene's Name as the "scene" form field.
 */
namespace CYTELOR.Interface
{
    /// <summary>
    /// 场景
    /// </summary>
    public interface IScene
    {
        string Name { get; }
    }

    /// <summary>
    /// 保存场景当前检测用户
    /// </summary>
    public interface ISceneDetectionUserHolder
    {
        void SetDetectionUser(IDetectionUser detectionUser);
    }

    /// <summary>
    /// 场景管理
    /// </summary>
    public interface ISceneManager
    {
        IScene Default { get; }

        IScene Current { get; }

        IScene this[string name] { get; }

        void SetDefaultScene(IScene scene);

        void SetCurrentScene(IScene scene);

        void AddOrUpdateScene(IScene scene);

        void RegistOneObserver(ISceneManagerObserver sceneManagerObserver);

        void RemoveOneObserver(ISceneManagerObserver sceneManagerObserver);
    }

    /// <summary>
    /// 场景管理的观察者
    /// </summary>
    public interface ISceneManagerObserver
    {
        void OnNotifiedWhenSceneManagerChanged(ISceneManager sceneManager);
    }
}
