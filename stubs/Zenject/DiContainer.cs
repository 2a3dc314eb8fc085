// Stand-in for Zenject.DiContainer (Zenject DI): bindings, resolution and reflection-based injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class DiContainer
    {
        private const BindingFlags DeclaredMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, (List<MemberInfo> members, List<MethodInfo> methods)> _injectablesCache = new Dictionary<Type, (List<MemberInfo>, List<MethodInfo>)>();

        private readonly Dictionary<Type, List<BindInfo>> _bindings = new Dictionary<Type, List<BindInfo>>();
        private readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();
        private readonly HashSet<object> _injected = new HashSet<object>(ReferenceEqualityComparer.Instance);
        private readonly HashSet<Type> _building = new HashSet<Type>();
        private bool _rootsResolved;

        public DiContainer()
        {
            BindInstance(this);
        }

        // ---- Binding ----

        private BindInfo AddBinding(IEnumerable<Type> contracts, Type concrete)
        {
            var info = new BindInfo { Concrete = concrete };
            foreach (var contract in contracts)
            {
                info.Contracts.Add(contract);
                if (!_bindings.TryGetValue(contract, out var list))
                    _bindings[contract] = list = new List<BindInfo>();
                list.Add(info);
            }
            return info;
        }

        public ConcreteIdBinder<TContract> Bind<TContract>()
        {
            return new ConcreteIdBinder<TContract>(this, AddBinding(new[] { typeof(TContract) }, typeof(TContract)));
        }

        public ConcreteIdBinder<TContract> Rebind<TContract>()
        {
            _bindings.Remove(typeof(TContract));
            return Bind<TContract>();
        }

        public ScopeBinder BindInstance<TContract>(TContract instance)
        {
            return Bind<TContract>().FromInstance(instance);
        }

        public FromBinder<TConcrete> BindInterfacesTo<TConcrete>()
        {
            return new FromBinder<TConcrete>(this, AddBinding(typeof(TConcrete).GetInterfaces(), typeof(TConcrete)));
        }

        public FromBinder<TConcrete> BindInterfacesAndSelfTo<TConcrete>()
        {
            return new FromBinder<TConcrete>(this, AddBinding(typeof(TConcrete).GetInterfaces().Append(typeof(TConcrete)), typeof(TConcrete)));
        }

        private BindInfo AddFactoryBinding(Type factoryType, Type productType)
        {
            var info = AddBinding(new[] { factoryType }, factoryType);
            info.Source = BindSource.Method;
            info.Single = true;
            info.ProductType = productType;
            info.Method = ctx =>
            {
                var factory = (PlaceholderFactoryBase)InstantiateExplicit(factoryType, InjectArgs.None);
                factory.Setup(this, info.ProductType, info.ProductMethod);
                return factory;
            };
            return info;
        }

        public FactoryBinder<TValue> BindFactory<TValue, TFactory>() where TFactory : PlaceholderFactory<TValue>
            => new FactoryBinder<TValue>(this, AddFactoryBinding(typeof(TFactory), typeof(TValue)));

        public FactoryBinder<P1, TValue> BindFactory<P1, TValue, TFactory>() where TFactory : PlaceholderFactory<P1, TValue>
            => new FactoryBinder<P1, TValue>(this, AddFactoryBinding(typeof(TFactory), typeof(TValue)));

        public FactoryBinder<TValue> BindFactory<P1, P2, TValue, TFactory>() where TFactory : PlaceholderFactory<P1, P2, TValue>
            => new FactoryBinder<TValue>(this, AddFactoryBinding(typeof(TFactory), typeof(TValue)));

        public FactoryBinder<TValue> BindFactory<P1, P2, P3, TValue, TFactory>() where TFactory : PlaceholderFactory<P1, P2, P3, TValue>
            => new FactoryBinder<TValue>(this, AddFactoryBinding(typeof(TFactory), typeof(TValue)));

        public FactoryBinder<TValue> BindFactory<P1, P2, P3, P4, TValue, TFactory>() where TFactory : PlaceholderFactory<P1, P2, P3, P4, TValue>
            => new FactoryBinder<TValue>(this, AddFactoryBinding(typeof(TFactory), typeof(TValue)));

        public FactoryBinder<TValue> BindFactory<P1, P2, P3, P4, P5, TValue, TFactory>() where TFactory : PlaceholderFactory<P1, P2, P3, P4, P5, TValue>
            => new FactoryBinder<TValue>(this, AddFactoryBinding(typeof(TFactory), typeof(TValue)));

        internal void OnNonLazy(BindInfo info)
        {
            if (_rootsResolved)
                GetInstance(info);
        }

        /// Called once the installers have run: injects the bound instances and creates the NonLazy bindings.
        public void ResolveRoots()
        {
            _rootsResolved = true;
            var infos = _bindings.Values.SelectMany(l => l).Distinct().ToList();
            foreach (var info in infos.Where(i => i.Source == BindSource.Instance && i.Instance != null))
                InjectOnce(info.Instance);
            foreach (var info in infos.Where(i => i.NonLazy))
                GetInstance(info);
        }

        // ---- Resolution ----

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type contract)
        {
            if (TryResolveInternal(contract, out var value))
                return value;
            throw new ZenjectException("Unable to resolve '" + contract + "': it has no binding in the container");
        }

        /// <summary>
        /// Looks up only an exact contract binding or a LazyInject&lt;&gt;. A List&lt;T&gt; member
        /// or parameter therefore gets no collection of every T binding here, unlike Zenject, which
        /// fills such a list with all matches.
        /// </summary>
        private bool TryResolveInternal(Type contract, out object value)
        {
            if (_bindings.TryGetValue(contract, out var list) && list.Count > 0)
            {
                if (list.Count > 1)
                    throw new ZenjectException("Found " + list.Count + " bindings for '" + contract + "' while resolving a single instance");
                value = GetInstance(list[0]);
                return true;
            }
            if (contract.IsGenericType && contract.GetGenericTypeDefinition() == typeof(LazyInject<>))
            {
                value = Activator.CreateInstance(contract, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null);
                return true;
            }
            value = null;
            return false;
        }

        private object GetInstance(BindInfo info)
        {
            if (info.Source == BindSource.Instance)
            {
                if (info.Instance != null)
                    InjectOnce(info.Instance);
                return info.Instance;
            }
            if (!info.Single)
                return CreateInstance(info);
            if (info.Source == BindSource.New)
            {
                if (!_singletons.TryGetValue(info.Concrete, out var single))
                    _singletons[info.Concrete] = single = CreateInstance(info);
                return single;
            }
            if (!info.HasSingleInstance)
            {
                info.SingleInstance = CreateInstance(info);
                info.HasSingleInstance = true;
            }
            return info.SingleInstance;
        }

        private object CreateInstance(BindInfo info)
        {
            switch (info.Source)
            {
                case BindSource.Method:
                    return info.Method(new InjectContext(this));
                case BindSource.NewGameObject:
                    return InstantiateComponentOnNewGameObject(info.Concrete);
                default:
                    return InstantiateExplicit(info.Concrete, InjectArgs.None);
            }
        }

        // ---- Instantiation ----

        public T Instantiate<T>(params object[] extraArgs) => (T)Instantiate(typeof(T), extraArgs);

        public object Instantiate(Type type, params object[] extraArgs) => InstantiateExplicit(type, InjectArgs.FromObjects(extraArgs));

        internal object InstantiateExplicit(Type type, InjectArgs args)
        {
            if (type.IsAbstract || type.IsInterface)
                throw new ZenjectException("Cannot instantiate '" + type + "': it is abstract or an interface; bind it To a concrete type");
            if (typeof(Component).IsAssignableFrom(type))
                throw new ZenjectException("Cannot instantiate component '" + type + "' with new: use InstantiateComponent or FromNewComponentOnNewGameObject");
            if (!_building.Add(type))
                throw new ZenjectException("Circular dependency while creating '" + type + "'");
            try
            {
                var ctor = ChooseConstructor(type);
                object instance = ctor == null ? Activator.CreateInstance(type) : Invoke(() => ctor.Invoke(ResolveParameters(ctor.GetParameters(), args, type)));
                InjectMembers(instance, args);
                args.CheckAllUsed(type);
                return instance;
            }
            finally
            {
                _building.Remove(type);
            }
        }

        private static ConstructorInfo ChooseConstructor(Type type)
        {
            var ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (ctors.Length <= 1)
                return ctors.FirstOrDefault();
            return ctors.SingleOrDefault(c => c.IsDefined(typeof(InjectAttribute)))
                ?? (ctors.Count(c => c.IsPublic) == 1 ? ctors.Single(c => c.IsPublic) : null)
                ?? ctors.OrderBy(c => c.GetParameters().Length).First();
        }

        public T InstantiateComponent<T>(GameObject gameObject) where T : Component
        {
            bool wasActive = gameObject.activeSelf;
            if (wasActive)
                gameObject.SetActive(false);
            var component = gameObject.AddComponent<T>();
            Inject(component);
            if (wasActive)
                gameObject.SetActive(true);
            return component;
        }

        private Component InstantiateComponentOnNewGameObject(Type type)
        {
            var gameObject = new GameObject(type.Name);
            gameObject.SetActive(false);
            var component = gameObject.AddComponent(type);
            Inject(component);
            gameObject.SetActive(true);
            return component;
        }

        /// Clones the prefab inactive, injects all its MonoBehaviours, then activates the clone so that Awake runs after injection.
        public GameObject InstantiatePrefab(Object prefab, Transform parent = null)
        {
            var source = prefab as GameObject ?? (prefab as Component)?.gameObject
                ?? throw new ZenjectException("InstantiatePrefab: the prefab is null or not a GameObject");
            bool wasActive = source.activeSelf;
            if (wasActive)
                source.SetActive(false);
            GameObject clone;
            try
            {
                clone = parent == null ? Object.Instantiate(source) : Object.Instantiate(source, parent);
            }
            finally
            {
                if (wasActive)
                    source.SetActive(true);
            }
            InjectGameObject(clone);
            if (wasActive)
                clone.SetActive(true);
            return clone;
        }

        // ---- Injection ----

        public void Inject(object injectable)
        {
            InjectMembers(injectable, InjectArgs.None);
        }

        public void InjectGameObject(GameObject gameObject)
        {
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
                Inject(behaviour);
        }

        internal void InjectOnce(object injectable)
        {
            if (!_injected.Contains(injectable))
                Inject(injectable);
        }

        private void InjectMembers(object instance, InjectArgs args)
        {
            _injected.Add(instance);
            var (members, methods) = GetInjectables(instance.GetType());
            foreach (var member in members)
            {
                if (member is FieldInfo field)
                    field.SetValue(instance, ResolveValue(field.FieldType, field.Name, args, instance.GetType()));
                else if (member is PropertyInfo property)
                    property.SetValue(instance, ResolveValue(property.PropertyType, property.Name, args, instance.GetType()));
            }
            foreach (var method in methods)
                Invoke(() => method.Invoke(instance, ResolveParameters(method.GetParameters(), args, instance.GetType())));
        }

        /// Fields and properties of the whole class chain, then the methods, base class first; an overridden method is called once.
        private static (List<MemberInfo>, List<MethodInfo>) GetInjectables(Type type)
        {
            lock (_injectablesCache)
            {
                if (_injectablesCache.TryGetValue(type, out var cached))
                    return cached;
                var members = new List<MemberInfo>();
                var methods = new List<MethodInfo>();
                var overridden = new HashSet<MethodInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    members.InsertRange(0, t.GetFields(DeclaredMembers).Where(f => f.IsDefined(typeof(InjectAttribute))));
                    members.InsertRange(0, t.GetProperties(DeclaredMembers).Where(p => p.IsDefined(typeof(InjectAttribute))));
                    var declared = t.GetMethods(DeclaredMembers).Where(m => m.IsDefined(typeof(InjectAttribute)) && !(m.IsVirtual && overridden.Contains(m.GetBaseDefinition()))).ToList();
                    foreach (var m in declared.Where(m => m.IsVirtual))
                        overridden.Add(m.GetBaseDefinition());
                    methods.InsertRange(0, declared);
                }
                return _injectablesCache[type] = (members, methods);
            }
        }

        private object[] ResolveParameters(ParameterInfo[] parameters, InjectArgs args, Type owner)
        {
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var p = parameters[i];
                // Parameters are matched by type alone in this stub. Zenject can also pick a
                // binding by identifier, given with WithId and [Inject(Id = ...)].
                if (!args.TryTake(p.ParameterType, out values[i]) && !TryResolveInternal(p.ParameterType, out values[i]))
                {
                    if (!p.HasDefaultValue)
                        throw new ZenjectException("Unable to resolve '" + p.ParameterType + "' for parameter '" + p.Name + "' of '" + owner + "': it has no binding in the container");
                    values[i] = p.DefaultValue;
                }
            }
            return values;
        }

        private object ResolveValue(Type type, string name, InjectArgs args, Type owner)
        {
            // Every [Inject] field or property is required here and throws when unresolved.
            // Zenject's [Inject(Optional = true)] instead leaves an unresolved member unset.
            if (args.TryTake(type, out var value) || TryResolveInternal(type, out value))
                return value;
            throw new ZenjectException("Unable to resolve '" + type + "' for member '" + name + "' of '" + owner + "': it has no binding in the container");
        }

        private static object Invoke(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
