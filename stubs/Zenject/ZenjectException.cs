// Stand-in for Zenject.ZenjectException (Zenject DI): a binding or injection failure.
using System;

namespace Zenject
{
    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message)
        {
        }
    }
}
