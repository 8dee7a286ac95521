using UnityEngine;
public partial class LensPreview : MonoBehaviour
{
    public void SetPosition(Vector3 viewPosition, Vector3 imagePivotPosition)
    {
        // Keep Z position zero for view camera.
        viewPosition.z = 0;

        // Update preview camera position and size.
        previewCamera.transform.position = viewPosition;
        // Ratio 2.56 / orthographicSize is 1 at size 2.56 (offset 2) and 0.5 at size 5.12 (offset
        // 2.5); Lerp clamps t to 0..1, so sizes below 2.56 stay at 2.
        var yOffset = Mathf.Lerp(3, 2, 2.56f / mainCamera.orthographicSize);
        imagePivotPosition = new Vector3(imagePivotPosition.x, imagePivotPosition.y + yOffset, -5);
        // Same ratio: scale 1.25 at size 2.56, 2.0 at size 5.12, approaching 2.75 as the main
        // camera zooms out.
        var scale = Mathf.Lerp(2.75f, 1.25f, 2.56f / mainCamera.orthographicSize);
        previewImage.SetLocalScaleXAndKeepAspect2D(scale);

        // Adjust the position of the preview image so it doesn't run off screen.
        previewImage.position = adjustImagePositionToStayInsideScreen(imagePivotPosition);
    }

    public void SetEnabled(bool enabled)
    {
        // Skips re-applying an unchanged state, which assumes the image's active state always
        // matches the camera's.
        if (previewCamera.enabled == enabled)
        {
            return;
        }

        previewCamera.enabled = enabled;
        previewImage.gameObject.SetActive(enabled);
    }

    // Keeps the preview image onscreen, and offsets the mouse position the least amount possible.
    private Vector3 adjustImagePositionToStayInsideScreen(Vector3 position)
    {
        var screenSize         = mainCamera.GetScreenSizeInWorldUnits();
        var previewImageSize   = previewImage.localScale;
        var cameraPosition     = mainCamera.transform.position;
        var previewHalfWidth   = previewImageSize.x / 2;
        var previewHalfHeight  = previewImageSize.y / 2;
        var screenHalfWidth    = screenSize.x / 2;
        var screenHalfHeight   = screenSize.y / 2;

        if (position.y + previewHalfHeight > cameraPosition.y + screenHalfHeight) // Image off top of screen.
        {
            var validY = cameraPosition.y + screenHalfHeight - previewHalfHeight;
            // Push the image left by as much as it moved vertically, capped at one image width, so
            // it slides aside instead of covering the pointer; the left/right clamp below then
            // runs on the shifted x.
            position.x -= Mathf.Min(position.y - validY, previewImageSize.x);
            position.y = validY;
        }
        else if (position.y - previewHalfHeight < cameraPosition.y - screenHalfHeight) // Image off bottom of screen.
        {
            var validY = cameraPosition.y - screenHalfHeight + previewHalfHeight;
            position.x -= Mathf.Min(validY - position.y, previewImageSize.x);
            position.y = validY;
        }

        // Horizontal clamp wins over the vertical shift, so the image always ends inside the
        // screen width.
        if (position.x + previewHalfWidth > cameraPosition.x + screenHalfWidth) // Image off right of screen.
        {
            position.x = cameraPosition.x + screenHalfWidth - previewHalfWidth;
        }
        else if (position.x - previewHalfWidth < cameraPosition.x - screenHalfWidth) // Image off left of screen.
        {
            position.x = cameraPosition.x - screenHalfWidth + previewHalfWidth;
        }

        return position;
    }
}
