using TMPro;
using UnityEngine;

/// <summary>
/// Shows the text of its ID in the current language on the text component beside it, again
/// whenever the language changes.
/// </summary>
public class LocalizedText : MonoBehaviour
{
	[SerializeField] private string id;

	public void SetID(string id)
	{
		this.id = id;
		Refresh();
	}

	private void OnEnable()
	{
		Language.OnLanguageChanged += Refresh;
		Refresh();
	}

	private void OnDisable()
	{
		Language.OnLanguageChanged -= Refresh;
	}

	private void Refresh()
	{
		if (!string.IsNullOrEmpty(id))
			GetComponent<TMP_Text>().text = Language.Get(id);
	}
}
