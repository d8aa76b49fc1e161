// Stand-in for what Unity's [GenerateAuthoringComponent] generator makes (Unity Entities 0.51): one MonoBehaviour that carries an
// IComponentData (or buffer) given by type name, so a JSON prefab can hold component data that has no authoring class:
//   {"type": "ComponentDataAuthoring", "fields": {"type": "NORDEVEX.SpinningComponent", "fields": {"speed": 2}}}
// "fields" is an object for component data, or an array of element objects for a buffer; it is kept as JSON text (a string field,
// so that Instantiate copies it and the Resources loader stores the object's text). Values read as in the rest of the
// prefab (enums by name, vectors as arrays, {"asset": ...}); an Entity field given as {"ref": "Child/Path"} becomes that object's
// entity. Conversion adds the data to the GameObject's entity.
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Unity.Entities.Hybrid
{
    public class ComponentDataAuthoring : MonoBehaviour
    {
        public string type;
        public string fields;

        internal void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var t = AssetLoader.FindType(type);
            if (t == null || !t.IsValueType) { Debug.LogError($"ComponentDataAuthoring on {name}: unknown component type '{type}'"); return; }
            var ctx = new AssetLoader.Context(name, transform.root.gameObject);
            var store = dstManager.S.GetStore(t);
            var values = string.IsNullOrWhiteSpace(fields) ? null : JToken.Parse(fields);
            if (typeof(IBufferElementData).IsAssignableFrom(t))
            {
                dstManager.S.GetStore(t).AddDefault(entity.Index);
                var add = typeof(DynamicBuffer<>).MakeGenericType(t).GetMethod("Add");
                var buffer = typeof(EntityManager).GetMethod(nameof(EntityManager.GetBuffer)).MakeGenericMethod(t).Invoke(dstManager, new object[] { entity, false });
                foreach (var item in values as JArray ?? new JArray())
                    add.Invoke(buffer, new[] { Read(t, item as JObject, ctx, conversionSystem) });
            }
            else store.SetBoxed(entity.Index, Read(t, values as JObject, ctx, conversionSystem));
        }

        static object Read(Type t, JObject values, AssetLoader.Context ctx, GameObjectConversionSystem conversionSystem)
        {
            var boxed = Activator.CreateInstance(t);
            if (values == null) return boxed;
            foreach (var p in values.Properties())
            {
                var f = t.GetField(p.Name);
                if (f == null) { Debug.LogWarning($"{t.Name} has no field '{p.Name}'"); continue; }
                object v = f.FieldType == typeof(Entity)
                    ? conversionSystem.GetPrimaryEntity((GameObject)AssetLoader.Convert(p.Value, typeof(GameObject), ctx))
                    : AssetLoader.Convert(p.Value, f.FieldType, ctx);
                f.SetValue(boxed, v);
            }
            return boxed;
        }
    }
}
