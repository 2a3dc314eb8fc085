// Stand-in for Zenject.MonoInstaller (Zenject DI): a MonoBehaviour whose InstallBindings adds bindings to the SceneContext's container.
using System;
using UnityEngine;

namespace Zenject
{
    public abstract class MonoInstaller : MonoBehaviour
    {
        [Inject]
        protected DiContainer Container { get; set; }

        public virtual void InstallBindings()
        {
            throw new NotImplementedException(GetType().Name + " does not override InstallBindings");
        }
    }
}
