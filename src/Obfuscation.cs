using System.Text;

/// <summary>
/// The userdata file's own encoding: the text XORed char by char with a key. It hides the file from
/// a casual reader; it is no encryption.
/// </summary>
public static class Obfuscation
{
	/// <summary>
	/// XORs each char with the key's char at the same position, the key repeating. Applied twice
	/// with the same key it gives the text back. With an ASCII key, ASCII text stays ASCII, so the
	/// result survives a UTF-8 text file.
	/// </summary>
	public static string Xor(string data, string key)
	{
		var result = new StringBuilder(data.Length);
		for (int i = 0; i < data.Length; i++)
			result.Append((char)(data[i] ^ key[i % key.Length]));
		return result.ToString();
	}

	/// <summary>
	/// Spreads a key over length chars (-1: the key's own length), mixing each char with its
	/// position so that a short or repetitive key leaves no plain pattern; the result is printable
	/// ASCII.
	/// </summary>
	public static string ImproveString(string key, int length)
	{
		if (length < 0)
			length = key.Length;
		var result = new StringBuilder(length);
		for (int i = 0; i < length; i++)
			result.Append((char)(0x20 + (key[i % key.Length] + i * 31 + i / key.Length * 7) % 0x5F));
		return result.ToString();
	}
}
