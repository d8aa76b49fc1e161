/*
 * Holds two inspector-assigned GameObject references, a source and a target, with no behaviour.
 */
using UnityEngine;

public class PrefabCopier : MonoBehaviour
{
    public GameObject sourceObject;
    public GameObject targetObject;
}
