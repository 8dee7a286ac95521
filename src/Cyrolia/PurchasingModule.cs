/*
 * Connects the store layer in IAPController to the game's dialogs and callbacks. On Start a
 * coroutine keeps trying to initialize the store while the device has network access. Purchase and
 * restore requests first show a waiting dialog, and the store call runs only once that dialog's
 * opening animation ends. Store results arrive as global events registered in Awake; each handler
 * closes the waiting dialog, shows a localized message where needed, and passes the outcome on
 * through the public Action fields.
 */
using CyroliaIAP;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Cyrolia {
    public class PurchasingModule : MonoBehaviour {
        public Action<string> OnPurchaseSuccess;
        public Action<string> OnPurchaseFailure;
        public Action OnPurchasesRestored;
        public Action OnIAPInitialized;

        protected Dialog pleaseWaitDialog;

        /// <summary>
        /// Seconds to wait after each initialization attempt before checking again.
        /// </summary>
        private const float timeToRetryConnection = 10.0f;

        protected virtual string ContactingStoreText => Language.Get("billing-contacting");
        protected virtual string BillingFailedText => Language.Get("billing-failed");
        protected virtual string DuplicateTransactionText => Language.Get("duplicate-transaction");
        protected virtual string BillingUnavailableText => Language.Get("billing-unavailable");
        protected virtual string RestorePurchasesFailedText => Language.Get("billing-restore-failed");

        public void InitiatePurchase (string id) {
            ContactingStoreForAction(() => IAPController.InitiatePurchase(id));
        }

        public void RestorePurchases () {
            ContactingStoreForAction(IAPController.RestoreTransactions);
        }

        public bool IsInitialized () {
            return IAPController.IsInitialized();
        }

        public void DisplayBillingUnavailableMessage () {
            InformationDialog.Create(BillingUnavailableText);
        }

		/// <summary>
		/// These four listeners are removed one for one in OnDestroy, so a destroyed module stops
		/// receiving store events.
		/// </summary>
		private void Awake () {
			Events.AddListener<OnPurchaseComplete>(OnPurchaseComplete);
			Events.AddListener<OnPurchaseFailed>(OnPurchaseFailed);
			Events.AddListener<OnPurchasesRestored>(OnRestorePurchases);
			Events.AddListener<OnIAPInitialized>(OnInitialized);
		}

        private void OnDestroy () {
			Events.RemoveListener<OnPurchaseComplete>(OnPurchaseComplete);
			Events.RemoveListener<OnPurchaseFailed>(OnPurchaseFailed);
			Events.RemoveListener<OnPurchasesRestored>(OnRestorePurchases);
			Events.RemoveListener<OnIAPInitialized>(OnInitialized);
        }

        private void Start () {
            StartCoroutine(InitializeIAPRoutine());
        }

        /// <summary>
        /// Online, each pass calls Initialize and then waits 10 seconds; offline, it yields a
        /// single frame and checks again, so the loop ends only once the store reports that it is
        /// initialized.
        /// </summary>
        private IEnumerator InitializeIAPRoutine () {
            var wait = new WaitForSeconds(timeToRetryConnection);
            while (!IAPController.IsInitialized()) {
                if (Application.internetReachability != NetworkReachability.NotReachable) {
                    IAPController.Initialize();
                    yield return wait;
                }
                yield return null;
            }
        }

        /// <summary>
        /// The action is attached to the waiting dialog's OnEndOpenAnimation, so the store call
        /// starts after the dialog is fully shown. If the store is not initialized, only the
        /// unavailable message appears and the action never runs.
        /// </summary>
        private void ContactingStoreForAction (Action action) {
            if (IAPController.IsInitialized()) {
                pleaseWaitDialog = InformationDialog.Create(ContactingStoreText, showLoading: true);
                pleaseWaitDialog.OnEndOpenAnimation += action;
            } else {
                DisplayBillingUnavailableMessage();
            }
        }

        /// <summary>
        /// Closes the wait dialog stored by ContactingStoreForAction, where one was opened: a store
        /// event can also come without the user's action (a deferred or restored purchase).
        /// </summary>
        protected virtual void OnPurchaseComplete (OnPurchaseComplete ev) {
            pleaseWaitDialog?.Close(false);
            OnPurchaseSuccess?.Invoke(ev.Product.definition.id);
		}

		protected virtual void OnPurchaseFailed (OnPurchaseFailed ev) {
            pleaseWaitDialog?.Close(false);
            // A duplicate transaction gets its own message, a user cancellation gets none, and
            // every other reason shows the generic failure text.
            if (ev.FailureReason == PurchaseFailureReason.DuplicateTransaction) {
                InformationDialog.Create(DuplicateTransactionText);
            } else if (ev.FailureReason != PurchaseFailureReason.UserCancelled) {
                InformationDialog.Create(BillingFailedText);
            }
            // OnPurchaseFailure is invoked for every reason, including cancellation, so listeners
            // can reset their state.
            OnPurchaseFailure?.Invoke(ev.Product.definition.id);
		}

		protected virtual void OnRestorePurchases (OnPurchasesRestored ev) {
            pleaseWaitDialog?.Close(false);
            // A failed restore shows a message and skips OnPurchasesRestored, so listeners hear
            // only about successful restores.
            if (!ev.Success) {
                InformationDialog.Create(RestorePurchasesFailedText);
				return;
			}
			OnPurchasesRestored?.Invoke();
		}

		protected virtual void OnInitialized (OnIAPInitialized ev) {
			OnIAPInitialized?.Invoke();
		}
    }
}
