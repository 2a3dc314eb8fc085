// Stand-in for Zenject's factory binders (BindFactory<..., TFactory>()): To<TConcrete>() and, with one parameter, FromMethod.
using System;

namespace Zenject
{
    public class FactoryBinder<TValue> : ScopeBinder
    {
        internal FactoryBinder(DiContainer container, BindInfo info) : base(container, info)
        {
        }

        public FactoryBinder<TValue> To<TConcrete>() where TConcrete : TValue
        {
            Info.ProductType = typeof(TConcrete);
            return this;
        }
    }

    public class FactoryBinder<TParam1, TValue> : FactoryBinder<TValue>
    {
        internal FactoryBinder(DiContainer container, BindInfo info) : base(container, info)
        {
        }

        public ScopeBinder FromMethod(Func<DiContainer, TParam1, TValue> method)
        {
            Info.ProductMethod = (container, args) => method(container, (TParam1)args[0]);
            return this;
        }
    }
}
