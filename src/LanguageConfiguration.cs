/// <summary>
/// The const members are fixed at compile time and inlined where they are used, while
/// GroupDuplicatesInLists is static readonly and read at run time.
/// </summary>
public static class LanguageConfiguration
{
	// For projects with only one language, or with very few lines of text, have this be false.
	public const bool UseSeparateFilesPerLanguage = true;
	
	// This should contain the location and name of the file that contains the translations.
	// For example, if the file is called "Language.csv" and located in an "Assets/Resources/Localization" folder, set this to "Localization/Language".
	// The file must be a .csv file, have Windows line endings (CRLF), and be UTF-8 encoded.
	// Take a look at the provided "Language.csv" inside "__CyroliaLib/Scenes/App Startup" for an example.
	public const string TranslationFilePath = "Localization/Localization";
	
	// If you have keys with the same path, set this to true to display a string resource group instead of a single duplicate text.
	// For example, a "load-format-1/title" and a "load-format-2/title" key exist. If this here is set to true, then the "load-format" group
	// will be listed when viewing all text elements that have a Text component which loads text under the "load-format" path.
	// The group can be reloaded if any of the texts are changed.
	// This is of course not desirable behavior if you want to change the texts in dependency of their location in the GUI hierarchy.
	// Therefore, when you require this behavior, set this value to false, and make sure not to have duplicate lists of text.
	public static readonly bool GroupDuplicatesInLists = false;
	
	/// <summary>
	/// The expression body builds a new array on every call, so a caller that changes the result
	/// leaves later calls unaffected.
	/// </summary>
	public static LanguageZone[] GetEnabledLanguages() => new[]
	{
		// Add Languages you want to support to this array (e.g. LanguageZone.en_gb)
		// All Languages in this array will be compiled into a Web WASM build.
		// Only one language will be included when building natively.
		
		LanguageZone.de_de,
		LanguageZone.en_gb,
		LanguageZone.pt_pt,
		LanguageZone.zh_cn
	};
}
