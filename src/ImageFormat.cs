/// <summary>
/// Image file formats, numbered implicitly from PNG at zero to RAW at three.
/// </summary>
public enum ImageFormat
{
	PNG,
	JPG,
	EXR,
	RAW
}
