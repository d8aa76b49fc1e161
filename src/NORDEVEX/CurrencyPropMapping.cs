/*
 * Serializable pairing of a prop id with an integer min value.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct CurrencyPropMapping
    {
        public EntityPropID propID;

        public int min;
    }
}
