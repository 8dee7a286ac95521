using System;
using System.Collections;
using UnityEngine;

public abstract class AppStartupBase : MonoBehaviour
{
	[SerializeField]
	private bool alwaysSkipUnlockScreen = false;
	
	[SerializeField]
	private CompatibilityUpdater[] updaters = null;
	
	protected abstract void	InitializePrioritizedSystems();
	protected abstract int	LoadLastRunAppVersion();
	protected abstract void	UpdateLastRunAppVersion();
	protected abstract void RunPrioritizedCompatibilityUpdates(int lastRunAppVersion);
	
	protected abstract void	InitializeOtherSystems();
	protected abstract void	SetupRuntimeSettings();
	protected abstract bool	LoadLastUser();
	protected abstract void	CallLanguageChooser(Action onLanguageChosen);
	
	protected abstract void DisplayUnlockDialog(Action onContinue);
	protected abstract void RunApp();
	
	private IEnumerator Start()
	{
		InitializePrioritizedSystems();
		
		// Check for compatibilities (like major engine updates, updated APIs or changes in r/w behavior).
		int lastRunVersion = LoadLastRunAppVersion(); // Get version of last run.
		if (lastRunVersion != Cyrolia.Version.AsInt)
			RunPrioritizedCompatibilityUpdates(lastRunVersion);
		
		// Load userdata.
		bool loaded = Userdata.Load();
		if (!loaded)
			Userdata.LoadDefault();
		
		// Load other stuff that are unrelated to timings.
		InitializeOtherSystems();
		SetupRuntimeSettings();
		
		// Wait for splash screen to dissapear. Fall back gracefully on issues.
		// Backup timestamp to add a timeout with an error in Debug mode.
		float time = Time.realtimeSinceStartup;
		while (!UnityEngine.Rendering.SplashScreen.isFinished)
		{
			yield return null;
			if (Time.realtimeSinceStartup > (time + 10))
			{
				Debug.Log("Continuing because splash screen is reportedly still showing after 10s.");
				break;
			}
		}

		// Load last user.
		if (!LoadLastUser())
		{
			// If no user was loaded, then continue with showing the choose language dialog.
			RunLanguageChooser();
		}
		else
		{
			// Otherwise, run compatibility updates after startup logic has finished.
			RunCompatibilityUpdates();
		}
	}
	
	private void RunLanguageChooser()
	{
		LanguageZone? lastClosedZone = null;
		
		if (lastClosedZone.HasValue)
		{
			Language.Load(lastClosedZone.Value, false);
			RunCompatibilityUpdates();
			return;
		}
		
		CallLanguageChooser(RunCompatibilityUpdates);
	}
	
	private void RunCompatibilityUpdates()
	{
		StartCoroutine(RunCompatibilityUpdates_Internal());
	}
	private IEnumerator RunCompatibilityUpdates_Internal()
	{
		// If a compatibility update is necessary, execute the update steps now.
		int lastRunVersion = LoadLastRunAppVersion();
		if (lastRunVersion != Cyrolia.Version.AsInt)
		{
			// Run each assigned updater in order.
			foreach (CompatibilityUpdater updater in updaters)
			{
				if (updater == null)
					continue;
				
				yield return updater.ExecuteUpdate(lastRunVersion);
			}
			
			// This will be called regardless of the returned result of the update.
			UpdateLastRunAppVersion();
		}
		
		// Check whether to unlock the app or not.
		if (!alwaysSkipUnlockScreen && !Userdata.HasFeature(AppFeatures.FullVersion))
		{
			// If the app is not unlocked, try to run an unlock sequence (logic specifically implemented for Master Composer).
			RunUnlockFullApp();
		}
		else
		{
			RunApp();
		}
	}
	
	public void RunUnlockFullApp()
	{
		// Validate and potentially run license expired messages.
		if (!Userdata.LicenseDynamicData.HasShownLicenseExpiredMessage && Userdata.HasLicenseExpired())
		{
			InformationDialog.Create(
				string.Format(
					Language.Get("key-checker/expired-on-date"),
					Userdata.License.ExpirationDate.Value.ToString("yyyy/MM/dd")
				),
				null,
				() =>
				{
					DisplayUnlockDialog(RunApp);
				},
				null,
				false
			);
			Userdata.LicenseDynamicData.HasShownLicenseExpiredMessage = true;
			Userdata.UpdateAppFeatures();
			return;
		}
		
		// Otherwise, show the unlock dialog without any message.
		DisplayUnlockDialog(RunApp);
	}
}
