using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Common base type so parameter assets of any value type can be referenced together.
    /// </summary>
    public class SharedParameterBase : ScriptableObject
    {
    }

    /// <summary>
    /// A parameter asset holding one value that every object referencing the asset shares.
    /// </summary>
    public class SharedParameter<T> : SharedParameterBase
    {
        public T value;
    }
    
    [CreateAssetMenu(menuName = "SharedParameter/Vector2Parameter")]
    public class SharedVector2Parameter : SharedParameter<Vector2>
    {
    }
}
