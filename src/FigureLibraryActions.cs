using UnityEngine;

/// <summary>
/// The copies of library figures that move over the sheet: the one dragged out of the library and
/// the one that follows the pointer in Insert mode. Each is a copy of the library's figure, put
/// under figuresParent in the sheet's layer.
/// </summary>
public class FigureLibraryActions : MonoBehaviour
{
	[SerializeField] private Transform figuresParent;

	public DraggableMenuFigure FigureToInsert { get; private set; }
	public DraggableMenuFigure FigureToDrag { get; private set; }

	/// <summary>
	/// Replaces the figure to insert with a copy of this library figure.
	/// </summary>
	public void CreateFigureToInsert(DraggableMenuFigure menuFigure)
	{
		StopInsert();
		FigureToInsert = CreateCopy(menuFigure);
	}

	/// <summary>
	/// Replaces the dragged figure with a copy of this library figure.
	/// </summary>
	public void CreateFigureToDrag(DraggableMenuFigure menuFigure)
	{
		StopDrag();
		FigureToDrag = CreateCopy(menuFigure);
	}

	public void StopInsert()
	{
		if (FigureToInsert != null)
			Destroy(FigureToInsert.gameObject);
		FigureToInsert = null;
	}

	public void StopDrag()
	{
		if (FigureToDrag != null)
			Destroy(FigureToDrag.gameObject);
		FigureToDrag = null;
	}

	/// <summary>
	/// Hides the figure to insert until Insert mode shows it again over a valid spot.
	/// </summary>
	public void DeactivateFigureToInsert()
	{
		if (FigureToInsert != null)
			FigureToInsert.gameObject.SetActive(false);
	}

	private DraggableMenuFigure CreateCopy(DraggableMenuFigure menuFigure)
	{
		DraggableMenuFigure copy = Instantiate(menuFigure, figuresParent);
		// The notes and a decorator's type aren't serialized, so Instantiate leaves them out.
		if (menuFigure is DraggableMenuNoteGroup noteGroup)
			for (int i = 0; i < noteGroup.NoteObjects.Count; i++)
				((DraggableMenuNoteGroup)copy).NoteObjects[i].Note = new Note(noteGroup.NoteObjects[i].Note);
		else if (menuFigure is DraggableMenuDecorator decorator)
			((DraggableMenuDecorator)copy).Type = decorator.Type;
		copy.transform.localRotation = Quaternion.identity;
		copy.transform.localScale = Vector3.one;
		copy.transform.SetLayerRecursively(figuresParent.gameObject.layer);
		return copy;
	}
}
