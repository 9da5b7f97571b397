/*
 * Keeps a registry of scenes keyed by name, tracks a default scene and a current scene, and tells
 * registered observers when the current scene switches. Scenes go into the registry through
 * AddOrUpdateScene and are read back through the indexer. SetCurrentScene is the only method here
 * that calls NotifyObservers, which passes this manager to each observer in the order they
 * registered. The current scene does not have to be one that is held in the registry.
 */
using System.Collections.Generic;
using CYTELOR.Interface;

namespace CYTELOR.SceneManager
{
    public class SceneManager : ISceneManager
    {
        private IScene _default;
        private IScene _current;

        private ILogger _logger;

        /// <summary>
        /// Each entry is keyed by the scene's Name, so a second scene with the same name replaces
        /// the first instead of sitting beside it.
        /// </summary>
        private Dictionary<string, IScene> _sceneList;


        public IScene Default
        {
            get { return this._default; }
        }

        public IScene Current
        {
            get { return this._current; }
        }


        public IScene this[string name]
        {
            get
            {
                // A name that is not present yields null instead of throwing, so callers must
                // check the result.
                if (this._sceneList != null &&
                     this._sceneList.ContainsKey(name))
                {
                    return this._sceneList[name];
                }

                return null;
            }
        }



        public SceneManager()
        {
            this._sceneList = new Dictionary<string, IScene>();
        }

        public void Initialize(ILogger logger)
        {
            this._logger = logger;
        }

        public void SetDefaultScene(IScene scene)
        {
            this._default = scene;
        }

        public void SetCurrentScene(IScene scene)
        {
            // Observers are notified only on a real switch between two non-null scenes, compared
            // by reference. The first assignment from null and a change back to null both update
            // Current without notifying anyone.
            bool notify =
                scene != null &&
                this._current != null &&
                this._current != scene;

            this._current = scene;

            if (notify == true)
            {
                this.NotifyObservers();
            }
        }

        public void AddOrUpdateScene(IScene scene)
        {
            if (scene == null)
            {
                return;
            }

            if (this._sceneList == null)
            {
                return;
            }

            string name = scene.Name;

            if (this._sceneList.ContainsKey(name) == true)
            {
                this._sceneList[name] = scene;
            }
            else
            {
                this._sceneList.Add(name, scene);
            }
        }



        List<ISceneManagerObserver> _sceneManagerObservers = new List<ISceneManagerObserver>();

        public void NotifyObservers()
        {
            if (this._sceneManagerObservers != null)
            {
                // Observers run in registration order, and null entries are skipped.
                for (int i = 0; i < this._sceneManagerObservers.Count; i++)
                {
                    ISceneManagerObserver observer = this._sceneManagerObservers[i];

                    if (observer != null)
                    {
                        observer.OnNotifiedWhenSceneManagerChanged(this);
                    }
                }
            }
        }

        public void RegistOneObserver(ISceneManagerObserver sceneManagerObserver)
        {
            // Duplicates are ignored, so each observer is notified at most once per change.
            if (sceneManagerObserver != null &&
                this._sceneManagerObservers != null &&
                this._sceneManagerObservers.Contains(sceneManagerObserver) == false)
            {
                this._sceneManagerObservers.Add(sceneManagerObserver);
            }
        }

        public void RemoveOneObserver(ISceneManagerObserver sceneManagerObserver)
        {
            // A null observer or one that was never registered is ignored without error.
            if (sceneManagerObserver != null &&
                this._sceneManagerObservers != null &&
                this._sceneManagerObservers.Contains(sceneManagerObserver) == true)
            {
                this._sceneManagerObservers.Remove(sceneManagerObserver);
            }
        }
    }
}
