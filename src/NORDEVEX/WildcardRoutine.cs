/*
 * Stage routine asset whose description is the text formatted with the dissolve strategy's fail
 * chance in place of {0}.
 */
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/WildcardRoutine")]
    public class WildcardRoutine : NodeRoutine
    {
        [SerializeField] private WildcardDissolveStrategy wildcardDissolveStrategy;

        public override string Description(ParameterizedRoutine param, string text, string textPlural = null)
        {
            return string.Format(text, wildcardDissolveStrategy.FailChance);
        }
    }
}
