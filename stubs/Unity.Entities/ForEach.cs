// Stand-in for SystemBase.Entities (Unity Entities 0.51 LambdaJobs): Unity's source generator rewrites the lambda into a job;
// here ForEach takes the lambda as a Delegate and runs it at once over the matching entities, writing `ref`/`in` parameters
// straight into the component storage. Parameters: Entity, `int entityInQueryIndex` (any other int gets 0), `ref`/`in`
// component data; the query is every `ref`/`in` component type plus WithAll, minus WithNone. Run/Schedule/ScheduleParallel all
// run at once. WithBurst/WithoutBurst/WithReadOnly/WithName and the like change nothing here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Unity.Jobs;

namespace Unity.Entities
{
    public struct ForEachLambdaJobDescription
    {
        readonly SystemBase system;
        Delegate lambda;
        List<Type> all, any, none;
        EntityQueryOptions options;

        internal ForEachLambdaJobDescription(SystemBase system) { this.system = system; lambda = null; all = any = none = null; options = default; }

        ForEachLambdaJobDescription With(ref List<Type> list, params Type[] types)
        {
            list = list == null ? new List<Type>() : new List<Type>(list);
            list.AddRange(types);
            return this;
        }
        public ForEachLambdaJobDescription WithAll<T1>() => With(ref all, typeof(T1));
        public ForEachLambdaJobDescription WithAll<T1, T2>() => With(ref all, typeof(T1), typeof(T2));
        public ForEachLambdaJobDescription WithAll<T1, T2, T3>() => With(ref all, typeof(T1), typeof(T2), typeof(T3));
        public ForEachLambdaJobDescription WithAll<T1, T2, T3, T4>() => With(ref all, typeof(T1), typeof(T2), typeof(T3), typeof(T4));
        public ForEachLambdaJobDescription WithAny<T1>() => With(ref any, typeof(T1));
        public ForEachLambdaJobDescription WithAny<T1, T2>() => With(ref any, typeof(T1), typeof(T2));
        public ForEachLambdaJobDescription WithAny<T1, T2, T3>() => With(ref any, typeof(T1), typeof(T2), typeof(T3));
        public ForEachLambdaJobDescription WithNone<T1>() => With(ref none, typeof(T1));
        public ForEachLambdaJobDescription WithNone<T1, T2>() => With(ref none, typeof(T1), typeof(T2));
        public ForEachLambdaJobDescription WithNone<T1, T2, T3>() => With(ref none, typeof(T1), typeof(T2), typeof(T3));
        public ForEachLambdaJobDescription WithReadOnly<T>(T capturedVariable) => this;
        public ForEachLambdaJobDescription WithBurst() => this;
        public ForEachLambdaJobDescription WithoutBurst() => this;
        public ForEachLambdaJobDescription WithName(string name) => this;
        public ForEachLambdaJobDescription ForEach(Delegate codeToRun) { lambda = codeToRun; return this; }

        public void Run() => Execute();
        /// <summary>
        /// The returned handle is always default here, so completing it or depending on it waits
        /// for nothing; in Unity it is the handle of the scheduled job.
        /// </summary>
        public JobHandle Schedule() { Execute(); return default; }
        public JobHandle Schedule(JobHandle dependency) { Execute(); return default; }
        public JobHandle ScheduleParallel() { Execute(); return default; }
        public JobHandle ScheduleParallel(JobHandle dependency) { Execute(); return default; }

        void Execute()
        {
            if (lambda == null) throw new InvalidOperationException("Entities.ForEach: no lambda given.");
            var invoker = LambdaInvoker.For(lambda.GetType());
            var types = invoker.ComponentTypes.Select(t => (ComponentType)t).Concat((all ?? new List<Type>()).Select(t => (ComponentType)t));
            var q = system.AddQuery(new EntityQuery(system.World.store, QueryDesc.From(types, any?.Select(t => (ComponentType)t),
                none?.Select(t => (ComponentType)t), options)));
            var store = q.store;
            var stores = invoker.ComponentTypes.Select(store.GetStore).ToArray();
            var matched = q.Match();
            for (int i = 0; i < matched.Length; i++)
            {
                var e = store.EntityAt(matched[i]);
                // Unity allows structural changes inside Entities.ForEach only with
                // WithStructuralChanges, which this stub lacks, so here such changes just make
                // later entities be skipped.
                if (!store.Exists(e) || stores.Any(s => !s.Has(e.Index))) continue; // changed by an earlier iteration
                invoker.Invoke(lambda, stores, e, i);
            }
        }
    }

    /// <summary>A compiled call of one lambda type: arguments are read from (and `ref` ones written to) the stores in place.</summary>
    internal sealed class LambdaInvoker
    {
        static readonly Dictionary<Type, LambdaInvoker> cache = new Dictionary<Type, LambdaInvoker>();
        public Type[] ComponentTypes;
        public Action<Delegate, Store[], Entity, int> Invoke;

        public static LambdaInvoker For(Type delegateType)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(delegateType, out var inv)) cache[delegateType] = inv = Build(delegateType);
                return inv;
            }
        }

        static LambdaInvoker Build(Type delegateType)
        {
            var invoke = delegateType.GetMethod("Invoke");
            var d = Expression.Parameter(typeof(Delegate), "d");
            var stores = Expression.Parameter(typeof(Store[]), "stores");
            var e = Expression.Parameter(typeof(Entity), "e");
            var index = Expression.Parameter(typeof(int), "index");
            var entityIndex = Expression.Field(e, nameof(Entity.Index));
            var comps = new List<Type>();
            var args = new List<Expression>();
            var objectStores = new List<(ParameterExpression local, Expression read)>();
            foreach (var p in invoke.GetParameters())
            {
                var t = p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
                if (t == typeof(Entity) && !p.ParameterType.IsByRef) { args.Add(e); continue; }
                if (t == typeof(int) && !p.ParameterType.IsByRef) { args.Add(p.Name == "entityInQueryIndex" ? index : Expression.Constant(0)); continue; }
                int k = comps.Count;
                comps.Add(t);
                var store = Expression.ArrayIndex(stores, Expression.Constant(k));
                if (t.IsValueType && typeof(IComponentData).IsAssignableFrom(t))
                {
                    // dense[Slot(e.Index)]: passed by reference, so the lambda writes the stored value itself
                    var st = Expression.Convert(store, typeof(DataStore<>).MakeGenericType(t));
                    var slot = Expression.Call(st, "Slot", null, entityIndex);
                    args.Add(Expression.ArrayAccess(Expression.Field(st, "dense"), slot));
                }
                else if (typeof(IBufferElementData).IsAssignableFrom(t.IsGenericType ? t.GetGenericArguments()[0] : t) && t.IsGenericType)
                {
                    var elem = t.GetGenericArguments()[0];
                    comps[k] = elem;
                    var st = Expression.Convert(store, typeof(BufferStore<>).MakeGenericType(elem));
                    args.Add(Expression.New(t.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(BufferData<>).MakeGenericType(elem) }, null),
                        Expression.Call(st, "Get", null, entityIndex)));
                }
                else
                {
                    // shared or managed components and component objects, by value
                    args.Add(Expression.Convert(Expression.Call(store, nameof(Store.GetBoxed), null, entityIndex), t));
                }
            }
            var call = Expression.Call(Expression.Convert(d, delegateType), invoke, args);
            var body = invoke.ReturnType == typeof(void) ? (Expression)call : Expression.Block(typeof(void), call);
            return new LambdaInvoker
            {
                ComponentTypes = comps.ToArray(),
                Invoke = Expression.Lambda<Action<Delegate, Store[], Entity, int>>(body, d, stores, e, index).Compile(),
            };
        }
    }
}
