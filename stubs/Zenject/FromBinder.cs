// Stand-in for Zenject's FromBinderGeneric<T>: where the bound instance comes from.
using System;

namespace Zenject
{
    public class FromBinder<TConcrete> : ScopeBinder
    {
        internal FromBinder(DiContainer container, BindInfo info) : base(container, info)
        {
        }

        private ScopeBinder From(BindSource source)
        {
            Info.Source = source;
            return this;
        }

        public ScopeBinder FromNewComponentOnNewGameObject() => From(BindSource.NewGameObject);

        public ScopeBinder FromInstance(TConcrete instance)
        {
            Info.Instance = instance;
            Info.Concrete = instance?.GetType() ?? Info.Concrete;
            return From(BindSource.Instance);
        }

        public ScopeBinder FromMethod(Func<InjectContext, TConcrete> method)
        {
            Info.Method = ctx => method(ctx);
            return From(BindSource.Method);
        }
    }
}
