// Stand-in for Zenject.InjectContext (Zenject DI): what a FromMethod binding is given.
namespace Zenject
{
    public class InjectContext
    {
        public DiContainer Container { get; }

        internal InjectContext(DiContainer container)
        {
            Container = container;
        }
    }
}
