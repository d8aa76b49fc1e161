// Stand-in for Unity.Entities.EntityQuery (Unity Entities 0.51): matched fresh on every call, no chunk cache.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace Unity.Entities
{
    public class EntityQuery : IDisposable
    {
        internal readonly EntityStore store;
        internal readonly QueryDesc[] descs;

        internal EntityQuery(EntityStore store, params QueryDesc[] descs) { this.store = store; this.descs = descs; }
        internal static EntityQuery FromDescs(EntityStore store, EntityQueryDesc[] queriesDesc) =>
            new EntityQuery(store, queriesDesc.Select(d => QueryDesc.From(d.All, d.Any, d.None, d.Options)).ToArray());

        internal string Key => string.Join("||", descs.Select(d => d.Key));

        /// <summary>Indices of the matching entities, in ascending order.</summary>
        internal int[] Match()
        {
            if (descs.Length == 1) return store.Match(descs[0]);
            var set = new SortedSet<int>();
            foreach (var d in descs) set.UnionWith(store.Match(d));
            return set.ToArray();
        }
        internal IEnumerable<Entity> Entities() => Match().Select(store.EntityAt).ToArray();

        public int CalculateEntityCount() => Match().Length;
        public bool IsEmpty => Match().Length == 0;

        /// <summary>
        /// Entities come back sorted by index here, while Unity returns them in chunk order.
        /// </summary>
        public NativeArray<Entity> ToEntityArray(Allocator allocator) => new NativeArray<Entity>(Entities().ToArray(), allocator);

        /// <summary>
        /// Does nothing here; Unity's Dispose frees the query.
        /// </summary>
        public void Dispose() { }
    }
}
