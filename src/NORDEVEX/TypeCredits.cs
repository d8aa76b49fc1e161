/*
 * Serializable credit categories, None (0) through Others (9); appending new members keeps stored
 * values stable.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public enum TypeCredits
    {
        None,
        Director,
        PublishingDirector,
        GameDesign,
        ThreeDArts,
        Programming,
        Translation,
        CommunityAndMarketing,
        Illustration,
        Others

    }

}
