/*
 * Rolls the credits contents linearly from their starting position to an end marker over
 * rollDuration. It then waits dalmevelTime seconds and shows the thanks-for-playing screen.
 */
using DigitalRuby.Tween;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using ObveRio.Creator.ThirdPartyExtension;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
public class CreditsController : SGMonoBehaviour
{
    [HeaderAttribute("Elements")]
    [SerializeField]
    private Transform contents;
    [SerializeField]
    private Transform endPosition;

    [HeaderAttribute("Configuration")]
    [SerializeField]
    private float rollDuration;
    [SerializeField]
    private float dalmevelTime;

    public void Initialize()
    {
        Vector3 initialPosition = contents.position;
        Vector3 targetPosition = endPosition.transform.position;

        TweenFactory.Tween(null, initialPosition, targetPosition, rollDuration, TweenScaleFunctions.Linear,
            progress =>
            {
                // Each frame's position is rounded component by component, so 3.6 becomes 4 and
                // the contents move in whole units.
                contents.position = progress.CurrentValue.ForEach(Mathf.Round);
            },
            completion =>
            {
                // Snaps exactly to the target in case the last progress step was rounded.
                contents.position = targetPosition;
         
                TweenFactoryExtension.Delay(dalmevelTime, delayCompletion =>
                {
                    GlobalSingleton<GameMaster>.Instance.SceneScreensManager.ShowThanksForPlayingScreen();
                });
            });
    }
}
}
