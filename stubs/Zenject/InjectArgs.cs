// Stand-in for Zenject's typed extra arguments (TypeValuePair list): runtime arguments matched by type, each used once.
using System;
using System.Collections.Generic;

namespace Zenject
{
    internal class InjectArgs
    {
        private readonly Type[] _types;
        private readonly object[] _values;
        private readonly bool[] _used;

        public static InjectArgs None => new InjectArgs(Type.EmptyTypes, Array.Empty<object>());

        public InjectArgs(Type[] types, object[] values)
        {
            _types = types;
            _values = values;
            _used = new bool[types.Length];
        }

        public static InjectArgs FromObjects(object[] values)
        {
            values ??= Array.Empty<object>();
            var types = new Type[values.Length];
            for (int i = 0; i < values.Length; i++)
                types[i] = values[i]?.GetType() ?? throw new ZenjectException("Extra argument " + i + " is null: its type cannot be matched");
            return new InjectArgs(types, values);
        }

        public bool TryTake(Type type, out object value)
        {
            for (int i = 0; i < _types.Length; i++)
            {
                if (!_used[i] && type.IsAssignableFrom(_types[i]))
                {
                    _used[i] = true;
                    value = _values[i];
                    return true;
                }
            }
            value = null;
            return false;
        }

        public void CheckAllUsed(Type target)
        {
            var unused = new List<string>();
            for (int i = 0; i < _types.Length; i++)
                if (!_used[i])
                    unused.Add(_types[i].Name);
            if (unused.Count > 0)
                throw new ZenjectException("Passed unnecessary arguments (" + string.Join(", ", unused) + ") when creating '" + target + "'");
        }
    }
}
