using UnityEngine;

/// <summary>
/// The help text in a dialog. Help mode keeps one dialog for all its searches: with DestroyOnEnd
/// off, closing only hides it and Open shows it again.
/// </summary>
public class HelpDialog : Dialog
{
	[Header("Help Dialog")]
	[SerializeField] private HelpController helpController;

	public bool DestroyOnEnd = true;

	public static HelpDialog Create()
	{
		return (HelpDialog)Create("Dialogs/Help Dialog", canBeClosedOnBackgroundClick: true);
	}

	/// <summary>
	/// Shows the hidden dialog again at the start of the given help entry.
	/// </summary>
	public void Open(int entryIndex)
	{
		gameObject.SetActive(true);
		helpController.MoveToEntry(entryIndex);
	}

	public override void Close(bool playSfx = true)
	{
		if (DestroyOnEnd)
			base.Close(playSfx);
		else
			gameObject.SetActive(false);
	}

	public void Destroy()
	{
		Destroy(gameObject);
	}

	public void ClickBlockerSetActive(bool active)
	{
		ClickBlocker.SetActive(active);
	}
}
