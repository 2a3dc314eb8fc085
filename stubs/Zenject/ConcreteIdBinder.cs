// Stand-in for Zenject's ConcreteIdBinderGeneric<TContract>: Bind<T>() then To<TConcrete>().
using System;

namespace Zenject
{
    public class ConcreteIdBinder<TContract> : FromBinder<TContract>
    {
        internal ConcreteIdBinder(DiContainer container, BindInfo info) : base(container, info)
        {
        }

        public FromBinder<TConcrete> To<TConcrete>() where TConcrete : TContract
        {
            Info.Concrete = typeof(TConcrete);
            return new FromBinder<TConcrete>(Container, Info);
        }

        public FromBinder<TContract> To(Type concrete)
        {
            if (!typeof(TContract).IsAssignableFrom(concrete))
                throw new ZenjectException("'" + concrete + "' does not derive from '" + typeof(TContract) + "'");
            Info.Concrete = concrete;
            return this;
        }
    }
}
