/*
 * Base for the dialog that offers buying the full version, restoring purchases, entering a license
 * or continuing in trial. Create loads the dialog prefab, and Setup wires the buttons, callbacks
 * and localized labels, greying out choices that do not apply. The price label is filled from the
 * store either at once or when the PurchasingModule reports that it is initialized. Each choice
 * button runs its callback and then closes the dialog. Subclasses supply HasFullVersion and the
 * purchase action, and call OnAppUnlocked once unlocking succeeds.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Cyrolia {
    public abstract class UnlockFullVersionDialogBase : Dialog {
        [Header("Unlock Full Version Dialog Base")]
        [SerializeField] protected PurchasingModule purchasingModule;
        [SerializeField] protected Button purchaseButton;
        [SerializeField] protected TextMeshProUGUI purchasePriceText;
        [SerializeField] protected TextMeshProUGUI purchaseButtonText;
        [SerializeField] protected Button restorePurchasesButton;
        [SerializeField] protected TextMeshProUGUI restorePurchasesButtonText;
        [SerializeField] protected Button licenseButton;
        [SerializeField] protected TextMeshProUGUI licenseButtonText;
        [SerializeField] protected Button trialButton;
        [SerializeField] protected TextMeshProUGUI trialButtonText;
        [SerializeField] protected Button backButton;
        [SerializeField] protected Button exitButton;

        /// <summary>
        /// Read by Cancel: when false, a cancel request leaves the dialog open.
        /// </summary>
        protected bool AllowBlockerInteract;

        public event Action OnAppUnlock;
        public event Action OnTrialChosen;
        public event Action OnBack;
        public event Action OnExit;

        /// <summary>
        /// Checked in Setup and in Start to grey out the trial and purchase buttons and to hide the
        /// restore button.
        /// </summary>
        protected abstract bool HasFullVersion { get; }

        protected abstract void OnPurchaseButtonClick ();

        /// <summary>
        /// The prefab at this resource path must carry a component derived from this class, because
        /// the result of Create is cast to it.
        /// </summary>
        public static UnlockFullVersionDialogBase Create (Action onAppUnlock = null, Action onTrialChosen = null, Action onBack = null, Action onExit = null, bool allowTrial = true, bool allowBack = true, bool allowExit = false, bool allowBlockerInteract = false) {
            UnlockFullVersionDialogBase dialog = (UnlockFullVersionDialogBase)Create("Dialogs/Unlock Full Version Dialog", depth: 1);
            dialog.Setup(onAppUnlock, onTrialChosen, onBack, onExit, allowTrial, allowBack, allowExit, allowBlockerInteract);
            return dialog;
        }

        /// <summary>
        /// Runs once from Create, before Unity calls Start, so the buttons and labels are ready
        /// before the first frame.
        /// </summary>
        private void Setup (Action onAppUnlock, Action onTrialChosen, Action onBack, Action onExit, bool allowTrial, bool allowBack, bool allowExit, bool allowBlockerInteract) {
            OnAppUnlock = onAppUnlock;
            OnTrialChosen = onTrialChosen;
            OnBack = onBack;
            OnExit = onExit;
            AllowBlockerInteract = allowBlockerInteract;

            backButton.gameObject.SetActive(allowBack);
            // The exit button stays hidden on mobile platforms even when allowExit is true.
            exitButton.gameObject.SetActive(allowExit && !Application.isMobilePlatform);

            // Trial is greyed out when the caller forbids it and also when the full version is
            // already owned, since no trial is needed then.
            if (!allowTrial || HasFullVersion) {
                GreyOutCanvasGroup(trialButton.GetComponent<CanvasGroup>());
            }

            if (HasFullVersion) {
                GreyOutCanvasGroup(purchaseButton.GetComponent<CanvasGroup>());
            }

            purchaseButton.onClick.AddListener(OnPurchaseButtonClick);
            restorePurchasesButton.onClick.AddListener(OnRestorePurchasesButtonClick);
            licenseButton.onClick.AddListener(OnLicenseButtonClick);
            trialButton.onClick.AddListener(OnTrialButtonClick);
            backButton.onClick.AddListener(OnBackButtonClick);
            exitButton.onClick.AddListener(OnExitButtonClick);

            purchaseButtonText.text = Language.Get("i-want-to-purchase-app");
            restorePurchasesButtonText.text = Language.Get("restore-purchases");
            licenseButtonText.text = Language.Get("i-have-a-license-from");
            trialButtonText.text = Language.Get("trial-play");

            // The price label is optional. If the store is not ready yet, SetPurchasePriceString
            // is deferred until the module raises OnIAPInitialized.
            if (purchasePriceText != null && !HasFullVersion) {
                if (purchasingModule.IsInitialized()) {
                    SetPurchasePriceString();
                } else {
                    purchasingModule.OnIAPInitialized += SetPurchasePriceString;
                }
            }
        }

        private void SetPurchasePriceString () {
            purchasePriceText.text = CyroliaIAP.IAPController.GetLocalizedPriceString(IAPConfig_Static.FullVersionID);
        }

        protected override void Start () {
            base.Start();
            // The restore button is hidden once the full version is owned, because there is
            // nothing left to restore.
            restorePurchasesButton.gameObject.SetActive(!HasFullVersion);
        }

        protected virtual void OnRestorePurchasesButtonClick () {
            // Each handler ignores clicks while the dialog is not interactive, so clicks during
            // its animations do nothing.
            if (!IsInteractive) return;
            purchasingModule.RestorePurchases();
        }

        protected virtual void OnLicenseButtonClick () {
            if (!IsInteractive) return;
            // This dialog closes when the license dialog reports back, whatever the response.
            InsertLicenseDialogBase.Create((response) => {
                Close(false);
            });
        }

        protected virtual void OnTrialButtonClick () {
            if (!IsInteractive) return;
            OnTrialChosen?.Invoke();
            Close(false);
        }

        protected virtual void OnBackButtonClick () {
            if (!IsInteractive) return;
            OnBack?.Invoke();
            Close(false);
        }

        protected virtual void OnExitButtonClick () {
            if (!IsInteractive) return;
            OnExit?.Invoke();
            Close(false);
        }

        /// <summary>
        /// Called by subclasses after the purchase or unlock succeeds; it runs the caller's unlock
        /// callback and then closes.
        /// </summary>
        protected void OnAppUnlocked () {
            OnAppUnlock?.Invoke();
            Close(false);
        }

        /// <summary>
        /// Left empty, so a confirm input neither makes a choice nor closes the dialog.
        /// </summary>
        public override void Confirm() {

        }

        /// <summary>
        /// The dialog closes from a cancel request only when the caller allowed blocker
        /// interaction.
        /// </summary>
        public override void Cancel() {
            if (AllowBlockerInteract) {
                base.Cancel();
            }
        }

        /// <summary>
        /// Half transparency shows the option is unavailable, and turning off raycasts stops it
        /// from taking clicks.
        /// </summary>
        protected void GreyOutCanvasGroup (CanvasGroup canvasGroup) {
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.alpha = 0.5f;
        }
    }
}
