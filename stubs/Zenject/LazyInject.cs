// Stand-in for Zenject.LazyInject<T> (Zenject DI): resolves its value from the container on first access.
namespace Zenject
{
    public class LazyInject<T>
    {
        private readonly DiContainer _container;
        private bool _hasValue;
        private T _value;

        internal LazyInject(DiContainer container)
        {
            _container = container;
        }

        public T Value
        {
            get
            {
                if (!_hasValue)
                {
                    _value = _container.Resolve<T>();
                    _hasValue = true;
                }
                return _value;
            }
        }
    }
}
