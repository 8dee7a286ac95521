using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A button's extras: the sound of a click, played at the volume ButtonAddonsConfiguration gives,
/// and the translation ID of the text that explains it.
/// </summary>
public class ButtonAddons : MonoBehaviour, IPointerClickHandler
{
	public bool EnableSounds = true;
	public AudioClip ClickSound;
	public string TranslationID;

	[SerializeField] private AudioSource audioSource;

	public void OnPointerClick(PointerEventData eventData)
	{
		if (EnableSounds)
			PlayButtonSound(ClickSound);
	}

	public void PlayButtonSound(AudioClip sound)
	{
		audioSource.PlayOneShot(sound, ButtonAddonsConfiguration.GetSoundsVolume());
	}
}
