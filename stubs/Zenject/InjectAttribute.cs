// Stand-in for Zenject.InjectAttribute (Zenject DI): marks fields, properties, methods and constructors to inject.
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute
    {
    }
}
