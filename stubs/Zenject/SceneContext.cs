// Stand-in for Zenject.SceneContext: on Awake it makes a DiContainer, runs Installers, injects every MonoBehaviour of the scene (inactive ones too), then creates the NonLazy bindings; the host creates the other scene objects inactive before activating the SceneContext's object, and activates them after.
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    public class SceneContext : MonoBehaviour
    {
        public List<MonoInstaller> Installers = new List<MonoInstaller>();

        public DiContainer Container { get; private set; }

        private void Awake()
        {
            Container = new DiContainer();
            Container.BindInstance(this);
            foreach (var installer in Installers)
            {
                Container.Inject(installer);
                installer.InstallBindings();
            }
            foreach (var behaviour in FindObjectsOfType<MonoBehaviour>(true))
            {
                if (behaviour != this)
                    Container.InjectOnce(behaviour);
            }
            Container.ResolveRoots();
        }
    }
}
