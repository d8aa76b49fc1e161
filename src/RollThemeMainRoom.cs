/*
 * An xNode graph node that adds nothing to base initialization and returns null for every port.
 */
using UnityEngine;
using XNode;

public class RollThemeMainRoom : Node
{
    // Use this for initialization
    protected override void Init()
    {
        base.Init();
    }

    public override object GetValue(NodePort port)
    {
        return null;
    }
}
