using UnityEngine;

/// <summary>
/// A magnified view of the sheet under a dragged figure (mouse only): previewCamera films the sheet
/// around the figure and previewImage, which shows what it films, is kept above the pointer and
/// inside the screen of mainCamera.
/// </summary>
public partial class LensPreview
{
    [SerializeField] private Camera previewCamera;
    [SerializeField] private Camera mainCamera;
    [SerializeField] private Transform previewImage;
}
