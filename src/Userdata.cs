using System;
using System.Collections.Generic;
using Cyrolia;
using Newtonsoft.Json;
using UnifiedIO;
using UnityEngine;
using Directory = UnifiedIO.Directory;
using File = UnifiedIO.File;
using LegacyUserdataNamespace;

// Userdata format versions:
// 13001: Re-write of the serialization system (47300)
//   Note that this is the first time the userdata is saved as a new JSON file called 'userdata';
//   the legacy userdata file 'LegacyUserdata.dat' cannot be loaded by this version.
//   However, a converter exists that will read the legacy format to update to the new format.

public class Userdata
{
	[JsonProperty("AppVersion", Required = Required.Always)]
	private int appVersion;

	[JsonProperty("License")]
	private LicenseData license = new LicenseData();

	[JsonProperty("LicenseDynamicData")]
	private LicenseDynamicData licenseDynamicData = new LicenseDynamicData();
	
	[JsonProperty("Items")]
	private HashSet<string> items = new HashSet<string>();
	private readonly HashSet<string> tempChangesAdd = new HashSet<string>();
	private readonly HashSet<string> tempChangesRemove = new HashSet<string>();

	
	public static Func<string> GetXorKey;
	
	private static Userdata instance;
	private static AppFeatures appFeatures = AppFeatures.None;
	
	private static void RunCompatibilityUpdates()
	{
		// Implement call to methods here if specific version updates are necessary.
	}
	
	private static Userdata ConvertLegacyUserdata()
	{
		// Check for legacy userdata and convert it to the new userdata format.
		bool loaded = LegacyUserdata.Load();
		if (!loaded)
			return null;
		
		File.Copy("Internal/userdata", "Internal/userdata.old");
		
		Userdata userdata = ConvertLegacyUserdataInternal(LegacyUserdata.Instance);
		LegacyUserdata.Instance = null;
		
		return userdata;
	}
	private static Userdata ConvertLegacyUserdataInternal(LegacyUserdata legacyUserdata) => new Userdata
	{
		appVersion = legacyUserdata.AppVersion,
		license = new LicenseData(legacyUserdata.LicenseID, legacyUserdata.LicenseKey, legacyUserdata.LicenseFeatures, legacyUserdata.LicenseExpirationDate, null),
		items = new HashSet<string>(legacyUserdata.Items)
	};
	
	private static void CheckAppFeatures()
	{
		appFeatures = AppFeatures.None;
		
		CheckFullVersion();
		CheckAllDlc();
	}
	
	public static bool HasFullVersionIAP() => HasItem(IAPConfig_Static.FullVersionID);
	
	private static void CheckFullVersion()
	{
		if (IsFullVersion() || HasValidLicense() || HasFullVersionIAP())
			appFeatures |= AppFeatures.FullVersion;
	}
	private static void CheckAllDlc()
	{
		if (HasValidLicense() && HasLicenseFeature(LicenseFeatures.AllDlc) && !HasAllDlcAccessExpired())
			appFeatures |= AppFeatures.AllDlc;
	}
	
	// Userdata loading events.
	public static event Action OnUserdataLoaded;
	public static event Action OnUserdataSaved;
	
	
	// Userdata properties.
	public static LicenseData License
	{
		get => instance.license;
		set
		{
			instance.license = value;
			instance.licenseDynamicData = new LicenseDynamicData();
		}
	}
	public static LicenseDynamicData LicenseDynamicData => instance.licenseDynamicData;
	
	
	// Userdata features & content.
	public static bool HasFeature(AppFeatures appFeature) => appFeatures.HasFlag(appFeature);
	public static bool AddItem(string id) => !instance.items.Contains(id) && instance.tempChangesAdd.Add(id);
	public static bool RemoveItem(string id) => instance.items.Contains(id) && instance.tempChangesRemove.Add(id);
	public static bool HasItem(string id) => instance.items.Contains(id);
	
	// Userdata license features.
	public static bool HasLicenseData() => instance.license.ID != null && instance.license.Key != null;
	public static bool HasValidLicense() => HasLicenseData() && !HasLicenseExpired();
	public static bool HasLicenseFeature(LicenseFeatures feature) => instance.license.Features.HasFlag(feature);
	public static bool HasLicenseExpirationDate() => instance.license.ExpirationDate.HasValue;
	public static bool HasLicenseDLCExpirationDate() => instance.license.DlcExpirationDate.HasValue;
	public static bool HasLicenseExpired()
	{
		DateTime now = DateTime.UtcNow;
		return instance.license.ExpirationDate.HasValue && now >= instance.license.ExpirationDate;
	}
	public static bool HasAllDlcAccessExpired()
	{
		DateTime now = DateTime.UtcNow;
		return instance.license.DlcExpirationDate.HasValue && now >= instance.license.DlcExpirationDate;
	}
	
	
	private static void SetInstance(Userdata userdata)
	{
		instance = userdata;
		CyroliaIAP.IAPModule_UnityPurchasing_Base.AddProduct = (id) => AddItem(id);
		CyroliaIAP.IAPModule_UnityPurchasing_Base.RemoveProduct = (id) => RemoveItem(id);
		CyroliaIAP.IAPModule_UnityPurchasing_Base.Save = () => Save();
	}
	
	public static void LoadDefault()
	{
		SetInstance(new Userdata());
		instance.appVersion = 13001;
		CheckAppFeatures();
	}
	
	public static bool Load()
	{
		string data = null;
		bool success = false;
		try
		{
			ReadFromEncryptedFile("Internal/userdata", out data);
			success = true;
		}
		catch {}
		if (!success) return false;
		
		Userdata userdata = null;
		try
		{
			// Userdata-format version 13001.
			userdata = JsonConvert.DeserializeObject<Userdata>(data);
			SetInstance(userdata);
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
			
			// Legacy userdata migration.
			userdata = ConvertLegacyUserdata();
			SetInstance(userdata);
			
			// Save the converted userdata right away.
			if (userdata != null)
				Save();
		}
		
		// Continue to load if the loading was successful.
		if (userdata != null)
		{
			// Compatibility handling.
			RunCompatibilityUpdates();
			instance.appVersion = 13001; // Update version number to latest schema.
			
			// Check the features that are applicable for this userdata.
			CheckAppFeatures();
		}
		
		if (userdata != null)
			OnUserdataLoaded?.Invoke();
		
		return userdata != null;
	}
	
	public static bool Save()
	{
		// Merge changes first.
		if (instance.tempChangesAdd.Count > 0 || instance.tempChangesRemove.Count > 0)
		{
			instance.items.UnionWith(instance.tempChangesAdd);
			instance.items.ExceptWith(instance.tempChangesRemove);
			instance.tempChangesAdd.Clear();
			instance.tempChangesRemove.Clear();
		}
		
		// Sanitize.
		CheckAppFeatures();
		
		// Continue with saving the profile.
		try
		{
			string data = JsonConvert.SerializeObject(instance, Formatting.Indented);
			WriteToEncryptedFile("Internal/userdata", data);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return false;
		}
		
		OnUserdataSaved?.Invoke();
		
		return true;
	}
	
	public static void UpdateAppFeatures()
	{
		CheckAppFeatures();
	}
	
	private static void ReadFromEncryptedFile(string relativePath, out string data)
	{
		data = File.ReadText(relativePath);
		data = Obfuscation.Xor(data, Obfuscation.ImproveString(GetXorKey(), -1));
	}
	private static void WriteToEncryptedFile(string relativePath, string data)
	{
		Directory.Create(System.IO.Path.GetDirectoryName(relativePath));
		
		data = Obfuscation.Xor(data, Obfuscation.ImproveString(GetXorKey(), -1));
		File.WriteText(relativePath, data);
	}
	
	private static bool IsFullVersion()
	{
#if FULLVERSION || CORNELIUSCOMPOSER_FULLVERSION
		return true;
#else
		return false;
#endif
	}
	
	private static bool IsSchoolVersion()
	{
#if MASTERCOMPOSER_SCHOOLVERSION
		return true;
#else
		return false;
#endif
	}
}
