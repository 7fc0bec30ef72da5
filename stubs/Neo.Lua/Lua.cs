// Stand-in for NeoLua: a Lua engine whose environments run chunks through MoonSharp. As in NeoLua, scripts see .NET
// objects' members, reach .NET types through the global "clr" (clr.System.Convert.ToDouble(...)), and ".." joins
// .NET objects by their text.
using System;
using System.Linq;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.RegistrationPolicies;

namespace Neo.IronLua
{
    public class Lua : IDisposable
    {
        public LuaGlobal CreateEnvironment() => new LuaGlobal();

        public void Dispose() { }
    }

    /// <summary>A global environment: variables set through the indexer are the script's globals.</summary>
    public class LuaGlobal
    {
        private readonly Script _script = new Script();

        static LuaGlobal()
        {
            UserData.RegistrationPolicy = new ClrPolicy();
        }

        public LuaGlobal()
        {
            _script.Globals["clr"] = Namespace(null);
        }

        public object this[string name]
        {
            get => _script.Globals.Get(name).ToObject();
            set => _script.Globals[name] = value;
        }

        /// <summary>Runs the chunk; its return values are the result. Syntax and run-time errors throw.</summary>
        public LuaResult DoChunk(string code, string name)
        {
            var result = _script.DoString(code, null, name);
            var values = result.Type == DataType.Tuple ? result.Tuple : result.IsVoid() ? new DynValue[0] : new[] { result };
            return new LuaResult(values.Select(v => v.ToObject()).ToArray());
        }

        /// <summary>A table standing for a .NET namespace: indexing it gives the type of that name, or a sub-namespace.</summary>
        private DynValue Namespace(string path)
        {
            var meta = new Table(_script);
            meta["__index"] = DynValue.NewCallback((context, args) =>
            {
                var name = path == null ? args[1].String : path + "." + args[1].String;
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
                if (type == null) return Namespace(name);
                UserData.RegisterType(type);
                return UserData.CreateStatic(type);
            });
            return DynValue.NewTable(new Table(_script) { MetaTable = meta });
        }

        /// <summary>Lets scripts use any .NET type, each with a "__concat" that joins values by their text.</summary>
        private class ClrPolicy : IRegistrationPolicy
        {
            private readonly IRegistrationPolicy _automatic = new AutomaticRegistrationPolicy();

            public IUserDataDescriptor HandleRegistration(IUserDataDescriptor newDescriptor, IUserDataDescriptor oldDescriptor)
            {
                var descriptor = _automatic.HandleRegistration(newDescriptor, oldDescriptor);
                return descriptor == null || descriptor is ConcatDescriptor ? descriptor : new ConcatDescriptor(descriptor);
            }

            public bool AllowTypeAutoRegistration(Type type) => true;
        }

        private class ConcatDescriptor : IUserDataDescriptor
        {
            private readonly IUserDataDescriptor _inner;

            public ConcatDescriptor(IUserDataDescriptor inner)
            {
                _inner = inner;
            }

            public string Name => _inner.Name;
            public Type Type => _inner.Type;
            public DynValue Index(Script script, object obj, DynValue index, bool isDirectIndexing) => _inner.Index(script, obj, index, isDirectIndexing);
            public bool SetIndex(Script script, object obj, DynValue index, DynValue value, bool isDirectIndexing) => _inner.SetIndex(script, obj, index, value, isDirectIndexing);
            public string AsString(object obj) => _inner.AsString(obj);
            public bool IsTypeCompatible(Type type, object obj) => _inner.IsTypeCompatible(type, obj);

            public DynValue MetaIndex(Script script, object obj, string metaname) => metaname == "__concat"
                ? DynValue.NewCallback((context, args) => DynValue.NewString(Text(args[0]) + Text(args[1])))
                : _inner.MetaIndex(script, obj, metaname);

            private static string Text(DynValue value) => value.Type == DataType.UserData ? value.UserData.Object?.ToString() : value.CastToString();
        }
    }

    public class LuaResult
    {
        private readonly object[] _values;

        public LuaResult(object[] values)
        {
            _values = values;
        }

        /// <summary>The index-th return value (from 0), or null past the last.</summary>
        public object this[int index] => index >= 0 && index < _values.Length ? _values[index] : null;
    }
}
