/*
 * Tests SceneManager's name-keyed scene store and its observers. Scenes are keyed by Name, so
 * adding a second scene with the same name replaces the first, and an unknown name gives null. The
 * observer records Current each time it is notified. The test expects one record only: setting the
 * default, setting the current scene to it twice, and setting null add nothing, while switching to
 * Squat adds one. After removal, the observer gets no more records.
 */
using System.Collections.Generic;
using CYTELOR.Interface;
using Xunit;

namespace CYTELOR.Tests
{
    public class SceneManagerTests
    {
        private class Scene : IScene
        {
            public string Name { get; set; }
        }

        private class Observer : ISceneManagerObserver
        {
            public List<IScene> Told { get; } = new List<IScene>();

            public void OnNotifiedWhenSceneManagerChanged(ISceneManager sceneManager)
            {
                // Reads Current at notification time, recording what the manager held when it
                // notified.
                Told.Add(sceneManager.Current);
            }
        }

        [Fact]
        public void ScenesByNameAndObserversToldOnlyWhenTheCurrentSceneChanges()
        {
            var manager = new SceneManager.SceneManager();
            var first = new Scene { Name = "DefaultScene" };
            var replaced = new Scene { Name = "DefaultScene" };
            var second = new Scene { Name = "Squat" };
            manager.AddOrUpdateScene(first);
            manager.AddOrUpdateScene(replaced);
            manager.AddOrUpdateScene(second);
            Assert.Same(replaced, manager["DefaultScene"]);
            Assert.Null(manager["Unknown"]);

            var observer = new Observer();
            manager.RegistOneObserver(observer);
            manager.SetDefaultScene(replaced);
            manager.SetCurrentScene(replaced);
            manager.SetCurrentScene(replaced);
            manager.SetCurrentScene(second);
            manager.SetCurrentScene(null);
            Assert.Same(replaced, manager.Default);
            Assert.Null(manager.Current);
            // Current ends as null, yet the list holds only Squat, so setting null is expected to
            // notify no one.
            Assert.Equal(new IScene[] { second }, observer.Told);

            manager.RemoveOneObserver(observer);
            manager.SetCurrentScene(first);
            manager.SetCurrentScene(second);
            Assert.Single(observer.Told);
        }
    }
}
