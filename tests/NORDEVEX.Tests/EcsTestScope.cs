using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NORDEVEX;
using UnityEngine;
using VContainer;

// The game's scope (GameLifetimeScope) publishes itself as CoreLifetimeScope's shared container in Configure,
// registering its managers under their interfaces; this one does the same with the services a test gives.
public class TestLifetimeScope : CoreLifetimeScope
{
    object[] services = Array.Empty<object>();

    protected override void Configure(IContainerBuilder builder)
    {
        _Instance = this;
        foreach (var service in services) builder.RegisterInstance(service).AsImplementedInterfaces();
    }

    public static IObjectResolver Start(params object[] services)
    {
        var go = new GameObject("TestLifetimeScope");
        go.SetActive(false);
        go.AddComponent<TestLifetimeScope>().services = services;
        go.SetActive(true);
        return SharedContainer;
    }
}

// A double of a game interface for managers that are not built: properties read from Values (set_ writes them),
// methods return Values[name] (or call it when it is a Func<object[], object>), else the default; every call is kept.
public class Fake<T> : DispatchProxy where T : class
{
    public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
    public readonly List<(string name, object[] args)> Calls = new List<(string, object[])>();

    public T Object => (T)(object)this;
    public static Fake<T> Make() => (Fake<T>)(object)Create<T, Fake<T>>();

    public Fake<T> With(string name, object value) { Values[name] = value; return this; }
    public IEnumerable<object[]> CallsTo(string name) => Calls.Where(c => c.name == name).Select(c => c.args);

    protected override object Invoke(MethodInfo method, object[] args)
    {
        Calls.Add((method.Name, args));
        if (method.Name.StartsWith("set_")) { Values[method.Name.Substring(4)] = args[0]; return null; }
        var key = method.Name.StartsWith("get_") ? method.Name.Substring(4) : method.Name;
        if (Values.TryGetValue(key, out var value)) return value is Func<object[], object> f ? f(args) : value;
        return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }
}
