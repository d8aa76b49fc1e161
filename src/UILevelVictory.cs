/*
 * Shows and hides the victory panel: it starts hidden, and Show rewinds the appear tween before
 * activating the panel, so the animation replays from the start each time.
 */
using NORDEVEX.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

using NORDEVEX;

public class UILevelVictory : MonoBehaviour
{
    [SerializeField] private Transform tfVictory;
    [SerializeField] private DOTweenAnimation tweenAppearAnimation;

    void Start()
    {
        tfVictory.gameObject.SetActive(false);
    }
    public void Show()
    {
        tweenAppearAnimation.DORewind();
        tfVictory.gameObject.SetActive(true);
        tweenAppearAnimation.DOPlay();
    }
    public void Hide()
    {
        // Hides instantly, with no reverse animation.
        tfVictory.gameObject.SetActive(false);
    }
}
