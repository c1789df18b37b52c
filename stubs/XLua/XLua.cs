// Stand-in for XLua over NLua (Lua 5.4): LuaEnv with its loaders, built-in modules and globals,
// the global CS through which Lua reaches C# classes, and print written to Debug.Log.
// LuaDLL.Lua's native modules (rapidjson, lpeg, protobuf), which no package serves, each give an
// empty module table.
using System;
using System.Collections.Generic;
using System.Text;

namespace XLua.LuaDLL
{
    public delegate int lua_CSFunction(IntPtr L);

    public static class Lua
    {
        public static int LoadRapidJson(IntPtr L)
        {
            return EmptyModule(L);
        }

        public static int LoadLpeg(IntPtr L)
        {
            return EmptyModule(L);
        }

        public static int LoadLuaProfobuf(IntPtr L)
        {
            return EmptyModule(L);
        }

        private static int EmptyModule(IntPtr L)
        {
            KeraLua.Lua.FromIntPtr(L).NewTable();
            return 1;
        }
    }
}

namespace XLua
{
    public class LuaFunction
    {
        private readonly NLua.LuaFunction function;

        public LuaFunction(NLua.LuaFunction function)
        {
            this.function = function;
        }

        public object[] Call(params object[] args)
        {
            return function.Call(args);
        }
    }

    public class LuaTable
    {
        private readonly NLua.Lua lua;

        public LuaTable(NLua.Lua lua)
        {
            this.lua = lua;
        }

        public T Get<T>(string key)
        {
            // Every LuaTable in this stub reads the Lua globals, whatever table it was made for;
            // in XLua a LuaTable reads its own table.
            object value = lua[key];
            if (typeof(T) == typeof(LuaFunction))
                return (T)(object)(value is NLua.LuaFunction function ? new LuaFunction(function) : null);
            // Values are only cast, not converted as in XLua, so asking for a type other than the
            // one NLua returned throws.
            return (T)value;
        }
    }

    public class LuaEnv
    {
        public delegate byte[] CustomLoader(ref string filepath);

        private readonly NLua.Lua lua = new NLua.Lua();
        private readonly List<CustomLoader> loaders = new List<CustomLoader>();
        private readonly List<KeraLua.LuaFunction> buildins = new List<KeraLua.LuaFunction>();

        public LuaTable Global { get; }

        public LuaEnv()
        {
            Global = new LuaTable(lua);
            lua.State.Encoding = Encoding.UTF8;
            lua["__xlua_assembly"] = (Func<string, string>)AssemblyOf;
            lua["__xlua_load"] = (Func<string, string>)Load;
            lua.DoString(@"
local assembly_of, load_assembly, import_type = __xlua_assembly, luanet.load_assembly, luanet.import_type
local function type_of(name)
    local assembly = assembly_of(name)
    if assembly then load_assembly(assembly) return import_type(name) end
end
CS = setmetatable({}, {__index = function(t, k) local v = type_of(k) rawset(t, k, v) return v end})
local Debug = type_of('UnityEngine.Debug')
print = function(...)
    local t = table.pack(...)
    for i = 1, t.n do t[i] = tostring(t[i]) end
    Debug.Log('LUA: ' .. table.concat(t, '\t'))
end
local load_file = __xlua_load
table.insert(package.searchers, 2, function(name)
    local code = load_file(name)
    if code then return assert(load(code, '@' .. name)) end
end)", "xlua_init");
        }

        public object[] DoString(byte[] chunk, string chunkName = "chunk")
        {
            return lua.DoString(chunk, chunkName);
        }

        /// <summary>A loader that require asks before Lua's own searchers; null means not found.</summary>
        public void AddLoader(CustomLoader loader)
        {
            loaders.Add(loader);
        }

        /// <summary>A module that require gets from its C function, through package.preload.</summary>
        public void AddBuildin(string name, LuaDLL.lua_CSFunction initer)
        {
            KeraLua.LuaFunction function = new KeraLua.LuaFunction(initer);
            buildins.Add(function);
            lua.State.GetGlobal("package");
            lua.State.GetField(-1, "preload");
            lua.State.PushCFunction(function);
            lua.State.SetField(-2, name);
            lua.State.Pop(2);
        }

        /// <summary>
        /// Any path a loader writes back through ref is dropped here and the chunk is named after
        /// the module name; XLua names the chunk after that path.
        /// </summary>
        private string Load(string name)
        {
            foreach (CustomLoader loader in loaders)
            {
                string path = name;
                byte[] code = loader(ref path);
                if (code != null)
                    return Encoding.UTF8.GetString(code);
            }
            return null;
        }

        private static string AssemblyOf(string typeName)
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetType(typeName) != null)
                    return assembly.GetName().Name;
            }
            return null;
        }
    }
}
