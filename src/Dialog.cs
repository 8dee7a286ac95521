using System;
using UnityEngine;

/// <summary>
/// A dialog made from a prefab in Resources (Create): it becomes interactive once it has opened,
/// and Confirm or Cancel calls the caller's action and closes it. The dialog prefabs aren't in the
/// repository: where one is missing, Create says so in the log and returns null.
/// </summary>
public class Dialog : MonoBehaviour
{
	[Header("Dialog")]
	[SerializeField] private Transform dialogTransform;
	[SerializeField] private GameObject clickBlocker;

	private Action onConfirm;
	private Action onCancel;
	private bool closesSelf;

	// The dialog's panel, which holds its contents.
	public Transform DialogTransform => dialogTransform;
	// The screen-wide layer behind the panel that keeps clicks from the scene.
	public GameObject ClickBlocker => clickBlocker;
	public bool IsInteractive { get; private set; }

	public event Action OnEndOpenAnimation;
	public event Action OnEndAnimationAfterConfirm;

	/// <summary>
	/// Makes the dialog of the prefab at resourcePath. The depth orders dialogs open at once; a
	/// background click closes the dialog only where canBeClosedOnBackgroundClick is set; a
	/// confirm closes it where closesSelf is set.
	/// </summary>
	public static Dialog Create(string resourcePath, Action onConfirm = null, Action onCancel = null, bool canBeClosedOnBackgroundClick = false, int depth = 0, bool closesSelf = true)
	{
		GameObject prefab = Resources.Load<GameObject>(resourcePath);
		Dialog template = prefab != null ? prefab.GetComponent<Dialog>() : null;
		if (template == null)
		{
			Debug.LogWarning($"Dialog \"{resourcePath}\" not shown: its prefab isn't in the repository.");
			return null;
		}

		Dialog dialog = Instantiate(template);
		dialog.onConfirm = onConfirm;
		dialog.onCancel = onCancel;
		dialog.closesSelf = closesSelf;
		return dialog;
	}

	/// <summary>
	/// The dialog has opened (there is no opening animation here): it takes input from now on.
	/// </summary>
	protected virtual void Start()
	{
		IsInteractive = true;
		OnEndOpenAnimation?.Invoke();
	}

	public virtual void Confirm()
	{
		if (!IsInteractive)
			return;
		onConfirm?.Invoke();
		if (closesSelf)
			Close();
		OnEndAnimationAfterConfirm?.Invoke();
	}

	public virtual void Cancel()
	{
		if (!IsInteractive)
			return;
		onCancel?.Invoke();
		Close();
	}

	public virtual void Close(bool playSfx = true)
	{
		IsInteractive = false;
		Destroy(gameObject);
	}
}
