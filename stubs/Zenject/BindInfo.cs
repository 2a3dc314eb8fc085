// Stand-in for Zenject's BindInfo (Zenject DI): what one Bind statement says.
using System;
using System.Collections.Generic;

namespace Zenject
{
    internal enum BindSource { New, Instance, Method, NewGameObject }

    internal class BindInfo
    {
        public List<Type> Contracts = new List<Type>();
        public Type Concrete;
        public BindSource Source;
        public object Instance;
        public Func<InjectContext, object> Method;
        public bool Single;
        public bool NonLazy;
        public bool HasSingleInstance;
        public object SingleInstance;
        public Type ProductType;
        public Func<DiContainer, object[], object> ProductMethod;
    }
}
