/*
 * Item list filter: None (0), Unlock (1) and Lock (2).
 */
using NORDEVEX;
using UnityEngine;

namespace NORDEVEX
{
    public enum TypeItemList
    {
        None,
        Unlock,
        Lock
    }
}
