using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Clicks, with the left mouse button, a random UI button that can be pressed now, at its screen
/// position as the UI camera shows it. Yields nothing when no such button exists.
/// </summary>
public class RandomButtonPressAction : IEnumerable<ISimulatedAction>
{
    private readonly Camera uiCamera;

    public RandomButtonPressAction(Camera uiCamera)
    {
        this.uiCamera = uiCamera;
    }

    public IEnumerator<ISimulatedAction> GetEnumerator()
    {
        // The buttons are looked up when the press is played, as menus open and close in between.
        List<Button> buttons = new List<Button>();
        foreach (Button button in Object.FindObjectsOfType<Button>())
        {
            if (button.IsInteractable())
            {
                buttons.Add(button);
            }
        }
        if (buttons.Count == 0)
        {
            yield break;
        }

        Button chosen = buttons[Random.Range(0, buttons.Count)];
        Vector2 position = uiCamera.WorldToScreenPoint(chosen.transform.position);
        foreach (ISimulatedAction step in new MouseClickAtPosAction(0, position))
        {
            yield return step;
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
