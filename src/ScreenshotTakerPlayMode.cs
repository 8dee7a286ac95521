/*
 * Renders a camera into an offscreen texture and returns the pixels as encoded image bytes. The
 * constructor enables the camera and redirects its output. TakeScreenShot can be called
 * repeatedly, and Dispose undoes the setup.
 */
using System;
using UnityEngine;

public class ScreenshotTakerPlayMode : IDisposable
{
	private readonly Camera camera;
	private readonly RenderTexture renderTexture;
	private readonly Texture2D texture;
	private readonly Rect screenShotRect;

	public ScreenshotTakerPlayMode(Camera camera, int width, int height)
	{
		texture = new Texture2D(width, height, TextureFormat.RGB24, false);
		renderTexture = new RenderTexture(width, height, 24);
		screenShotRect = new Rect(0f, 0f, width, height);

		this.camera = camera;
		camera.enabled = true;

		camera.targetTexture = renderTexture;
		// ReadPixels reads from the active render texture, so it must stay active until
		// TakeScreenShot.
		RenderTexture.active = renderTexture;
	}

	public byte[] TakeScreenShot(ImageFormat format = ImageFormat.PNG)
	{
		camera.Render();
		// Copies the full width×height area into the texture, starting at its origin.
		texture.ReadPixels(screenShotRect, 0, 0);

		switch (format)
		{
			case ImageFormat.PNG:
				return texture.EncodeToPNG();
			case ImageFormat.JPG:
				return texture.EncodeToJPG(100);
			case ImageFormat.EXR:
				return texture.EncodeToEXR();
			case ImageFormat.RAW:
				return texture.GetRawTextureData();
		}

		// This is just added for safety
		throw new Exception("Called TakeScreenShot with invalid image format: " + format);
	}

	public void Dispose()
	{
		camera.enabled = false;
		camera.targetTexture = null;
		// Dispose clears the camera target and active texture before destroying both textures.
		RenderTexture.active = null;

		UnityEngine.Object.Destroy(texture);
		UnityEngine.Object.Destroy(renderTexture);
	}
}
