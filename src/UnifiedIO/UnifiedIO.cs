using System.IO;
using UnityEngine;

namespace UnifiedIO
{
	/// <summary>
	/// File access by paths relative to the app's data folder (Application.persistentDataPath), with
	/// '/' as separator on every platform.
	/// </summary>
	public static class File
	{
		public static bool Exists(string relativePath) => System.IO.File.Exists(Path.Combine(Application.persistentDataPath, relativePath));

		public static string ReadText(string relativePath) => System.IO.File.ReadAllText(Path.Combine(Application.persistentDataPath, relativePath));

		public static void WriteText(string relativePath, string text) => System.IO.File.WriteAllText(Path.Combine(Application.persistentDataPath, relativePath), text);

		// An existing target is replaced, as a backup copy is meant to hold the latest source.
		public static void Copy(string sourceRelativePath, string targetRelativePath) =>
			System.IO.File.Copy(Path.Combine(Application.persistentDataPath, sourceRelativePath), Path.Combine(Application.persistentDataPath, targetRelativePath), true);
	}

	public static class Directory
	{
		public static bool Exists(string relativePath) => System.IO.Directory.Exists(Path.Combine(Application.persistentDataPath, relativePath));

		// Creating a folder that exists already does nothing.
		public static void Create(string relativePath) => System.IO.Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, relativePath));

		public static void Delete(string relativePath) => System.IO.Directory.Delete(Path.Combine(Application.persistentDataPath, relativePath), true);

		/// <summary>
		/// Deletes every file and folder inside the folder and keeps the folder itself.
		/// </summary>
		public static void DeleteContents(string relativePath)
		{
			var directory = new DirectoryInfo(Path.Combine(Application.persistentDataPath, relativePath));
			foreach (FileInfo file in directory.GetFiles())
				file.Delete();
			foreach (DirectoryInfo subdirectory in directory.GetDirectories())
				subdirectory.Delete(true);
		}

		/// <summary>
		/// Returns the paths of the folders found, relative to the data folder like the path given; a
		/// null pattern matches every name.
		/// </summary>
		public static string[] GetDirectories(string relativePath, string searchPattern, SearchOption searchOption)
		{
			string root = Application.persistentDataPath;
			string[] paths = System.IO.Directory.GetDirectories(Path.Combine(root, relativePath), searchPattern ?? "*", searchOption);
			for (int i = 0; i < paths.Length; i++)
				paths[i] = Path.GetRelativePath(root, paths[i]).Replace('\\', '/');
			return paths;
		}
	}
}
