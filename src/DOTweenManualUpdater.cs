/*
 * Advances DOTween tweens every frame with scaled and unscaled frame times.
 */
using DG.Tweening;
using UnityEngine;

public class DOTweenManualUpdater : MonoBehaviour
{
    private void Update()
    {
        DOTween.ManualUpdate(Time.deltaTime, Time.unscaledDeltaTime);
    }
}
