// Stand-in for Zenject.PlaceholderFactory<..., TValue> (Zenject DI): Create(...) builds the bound type with the runtime arguments matched by type.
using System;

namespace Zenject
{
    public abstract class PlaceholderFactoryBase
    {
        private DiContainer _container;
        private Type _productType;
        private Func<DiContainer, object[], object> _productMethod;

        internal void Setup(DiContainer container, Type productType, Func<DiContainer, object[], object> productMethod)
        {
            _container = container;
            _productType = productType;
            _productMethod = productMethod;
        }

        protected TValue CreateInternal<TValue>(Type[] types, params object[] args)
        {
            if (_container == null)
                throw new ZenjectException("Factory '" + GetType() + "' was not bound with BindFactory");
            if (_productMethod != null)
                return (TValue)_productMethod(_container, args);
            return (TValue)_container.InstantiateExplicit(_productType, new InjectArgs(types, args));
        }
    }

    public class PlaceholderFactory<TValue> : PlaceholderFactoryBase
    {
        public virtual TValue Create() => CreateInternal<TValue>(Type.EmptyTypes);
    }

    public class PlaceholderFactory<P1, TValue> : PlaceholderFactoryBase
    {
        public virtual TValue Create(P1 p1) => CreateInternal<TValue>(new[] { typeof(P1) }, p1);
    }

    public class PlaceholderFactory<P1, P2, TValue> : PlaceholderFactoryBase
    {
        public virtual TValue Create(P1 p1, P2 p2) => CreateInternal<TValue>(new[] { typeof(P1), typeof(P2) }, p1, p2);
    }

    public class PlaceholderFactory<P1, P2, P3, TValue> : PlaceholderFactoryBase
    {
        public virtual TValue Create(P1 p1, P2 p2, P3 p3) => CreateInternal<TValue>(new[] { typeof(P1), typeof(P2), typeof(P3) }, p1, p2, p3);
    }

    public class PlaceholderFactory<P1, P2, P3, P4, TValue> : PlaceholderFactoryBase
    {
        public virtual TValue Create(P1 p1, P2 p2, P3 p3, P4 p4) => CreateInternal<TValue>(new[] { typeof(P1), typeof(P2), typeof(P3), typeof(P4) }, p1, p2, p3, p4);
    }

    public class PlaceholderFactory<P1, P2, P3, P4, P5, TValue> : PlaceholderFactoryBase
    {
        public virtual TValue Create(P1 p1, P2 p2, P3 p3, P4 p4, P5 p5) => CreateInternal<TValue>(new[] { typeof(P1), typeof(P2), typeof(P3), typeof(P4), typeof(P5) }, p1, p2, p3, p4, p5);
    }
}
