/*
 * Forwards pointer events from Unity's EventSystem to assignable Action fields, so other code can
 * react to hover, press, release and left click.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class ButtonEventActions : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler {
	/// <summary>
	/// Empty lambda defaults let each handler invoke its Action without a null check.
	/// </summary>
	public Action OnHover = () => { };
	public Action OnHoverOut = () => { };
	public Action OnClick = () => { };
	public Action OnDown = () => { };
	public Action OnRelease = () => { };

	public void OnPointerEnter(PointerEventData eventData) {
		OnHover();
	}

	public void OnPointerExit(PointerEventData eventData) {
		OnHoverOut();
	}

	public void OnPointerClick(PointerEventData eventData) {
		// Only left clicks fire OnClick, while down and up fire for any button.
		if(eventData.button == PointerEventData.InputButton.Left) {
			OnClick();
		}
	}

	public void OnPointerDown(PointerEventData eventData) {
		OnDown();
	}

	public void OnPointerUp(PointerEventData eventData) {
		OnRelease();
	}
}
