/*
 * During compatibility updates, shows the privacy policy dialog when no last-run version is
 * recorded or a listed policy version falls after it. It then holds the coroutine until the user
 * confirms.
 */
using System.Collections;
using UnityEngine;

public class PrivacyPolicyUpdater : CompatibilityUpdater
{
    [SerializeField] private int[] versionsWithPrivacyPolicyUpdates;

    public override IEnumerator ExecuteUpdate(int lastRunVersion)
    {
        if (HasPrivacyPolicyUpdate(lastRunVersion))
        {
            bool canContinue = false;
            var dialog = PrivacyPolicyDialog.Create(null);
            dialog.ClickBlocker.gameObject.SetActive(false);
            dialog.OnEndAnimationAfterConfirm += () => { canContinue = true; };
            // Yields one frame at a time until the confirm animation ends, so the update cannot
            // finish before acceptance.
            while (!canContinue)
                yield return null;
        }
    }

    private bool HasPrivacyPolicyUpdate(int lastRunVersion)
    {
        if (lastRunVersion <= 0)
            return true;
        
        foreach (var version in versionsWithPrivacyPolicyUpdates)
        {
            // With 9400 listed, going from 9300 to 9400 shows the dialog, but 9400 to 9500 does
            // not.
            if (lastRunVersion < version && Cyrolia.Version.AsInt >= version)
                return true;
        }
        return false;
    }
}
