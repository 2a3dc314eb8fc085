// Stand-in for Zenject's scope binders (ScopeConcreteIdArgConditionCopyNonLazyBinder): AsSingle, AsTransient, NonLazy.
namespace Zenject
{
    public class ScopeBinder
    {
        internal readonly DiContainer Container;
        internal readonly BindInfo Info;

        internal ScopeBinder(DiContainer container, BindInfo info)
        {
            Container = container;
            Info = info;
        }

        public ScopeBinder AsSingle()
        {
            Info.Single = true;
            return this;
        }

        public ScopeBinder AsTransient()
        {
            Info.Single = false;
            return this;
        }

        public ScopeBinder NonLazy()
        {
            Info.NonLazy = true;
            Container.OnNonLazy(Info);
            return this;
        }
    }
}
