/*
 * Runs once before the first scene loads. It turns off Unity analytics and performance reporting,
 * starts DOTween, and wires the static hooks used by dialogs, buttons, scene loading and user
 * data. It then creates the event system and application objects, which persist across scene
 * loads.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;

public class ApplicationInitializer
{

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void OnBeforeSceneLoadRuntimeMethod()
    {
        //first thing, make sure that Unity Analytics are disabled
        Analytics.enabled = false;
        Analytics.deviceStatsEnabled = false;
        Analytics.limitUserTracking = true;
        PerformanceReporting.enabled = false;

        DOTween.Init(null, true);
        SceneLoader.OnBeforeSceneUnload += InputContextManager.ClearContexts;
        Userdata.GetXorKey = ProtectedData.GetUserdataXorKey;

        // Button sounds play at half the menu volume, or at 0.5 when no user settings are active;
        // for example, a menu volume of 0.8 gives 0.4.
        ButtonAddonsConfiguration.GetSoundsVolume = () => 0.5f * (UserSettings.Active?.MenusVolume ?? 1.0f);
        ConfirmationDialog.GetDefaultConfirmText += () => Language.Get("yes");
        ConfirmationDialog.GetDefaultCancelText += () => Language.Get("no");
        InformationDialog.GetDefaultConfirmText += () => Language.Get("ok");

        GameObject eventsystemObj = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/[Event System]"));
        eventsystemObj.name = "[Event System]";
        UnityEngine.Object.DontDestroyOnLoad(eventsystemObj);

        GameObject applicationObj = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/[Application]"));
        applicationObj.name = "[Application]";
        UnityEngine.Object.DontDestroyOnLoad(applicationObj);

        GameObject transitionerObj = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Scene Transitioner"));
        transitionerObj.name = "Scene Transitioner";
        // Parented under the application object, so it survives scene loads with it and needs no
        // DontDestroyOnLoad call of its own.
        transitionerObj.transform.SetParent(applicationObj.transform, false);

        SetupEditorStuff();
    }

    private static void SetupEditorStuff()
    {
    }
}
