using UnityEngine;

/// <summary>
/// Opens an input context for its part of the scene: the IInputMapper components at or below it
/// (up to a nested InputContextComponent) register their keys in it, and while no context is open
/// at a deeper focus depth its listeners are called each frame.
/// </summary>
public class InputContextComponent : MonoBehaviour
{
	/// <summary>
	/// Off for contexts that their owner opens itself (the help mode blocker).
	/// </summary>
	[SerializeField] private bool enableOnStart = true;
	/// <summary>
	/// 0 for a screen's own contexts; deeper for what opens over them (dialogs, the help mode).
	/// </summary>
	[SerializeField] public int focusDepth;

	private InputContext context;

	private void Start()
	{
		if (enableOnStart)
			Enable();
	}

	private void Update()
	{
		if (IsBeingProcessed())
			context.ProcessKeys();
	}

	private void OnDestroy()
	{
		Disable();
	}

	/// <summary>
	/// Opens this context at its focus depth; it covers the contexts at lesser depths.
	/// </summary>
	public void Enable()
	{
		InputContextManager.Push(GetContext(), focusDepth);
	}

	/// <summary>
	/// Closes this context; the ones it covered get the keys again.
	/// </summary>
	public void Disable()
	{
		if (context != null)
			InputContextManager.Remove(context);
	}

	/// <summary>
	/// True while this context gets the keys; false while another is open at a deeper focus depth,
	/// or after the scene's contexts were cleared.
	/// </summary>
	public bool IsBeingProcessed()
	{
		return context != null && InputContextManager.IsProcessed(context);
	}

	private InputContext GetContext()
	{
		if (context == null)
		{
			context = new InputContext();
			foreach (IInputMapper mapper in GetComponentsInChildren<IInputMapper>(true))
			{
				if (((Component)mapper).GetComponentInParent<InputContextComponent>(true) == this)
					mapper.Register(context);
			}
		}
		return context;
	}
}
