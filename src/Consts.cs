/// <summary>
/// Names for the internal folder and its files; UserSettings keeps the last loaded user's name in
/// that folder.
/// </summary>
public static class Consts {
  public const string INTERNAL_FOLDER = "Internal";
  public const string INTERNAL_LAST_USER_FILE = "last_user.txt";
  public const string INTERNAL_LAST_VERSION_FILE = "last_version.json";
}
