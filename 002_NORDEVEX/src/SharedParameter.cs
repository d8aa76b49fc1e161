using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Common base type so parameter assets of any value type can be referenced together.
    /// </summary>
    public class SharedParameterBase : ScriptableObject
    {
    }
    
    [CreateAssetMenu(menuName = "SharedParameter/Vector2Parameter")]
    public class SharedVector2Parameter : SharedParameter<Vector2>
    {
    }
}
