/*
 * Lets code await a UnityWebRequestAsyncOperation. GetAwaiter wraps the operation in an awaiter
 * that subscribes to its completed event. A continuation given to OnCompleted runs when that event
 * fires, or at once if the event fired before it was registered. GetResult returns true only when
 * the request had neither a network error nor an HTTP error.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine.Networking;

public static class UnityWebRequestExtensions
{
    public static UnityWebRequestAwaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation)
    {
        return new UnityWebRequestAwaiter(asyncOperation);
    }

    public class UnityWebRequestAwaiter : INotifyCompletion
    {
        private readonly UnityWebRequestAsyncOperation asyncOperation;
        private Action onComplete;
        /// <summary>
        /// Set when completion arrives before any continuation is registered, so OnCompleted can
        /// run the late continuation itself.
        /// </summary>
        private bool didTryCompleteAndFailed;

        public UnityWebRequestAwaiter(UnityWebRequestAsyncOperation asyncOperation)
        {
            this.asyncOperation = asyncOperation;
            asyncOperation.completed += _ =>
            {
                if (onComplete != null)
                {
                    onComplete();
                    return;
                }

                didTryCompleteAndFailed = true;
            };
        }

        /// <summary>
        /// When this is already true, await calls GetResult directly and never calls OnCompleted.
        /// </summary>
        public bool IsCompleted => asyncOperation.isDone;

        public void OnCompleted(Action onComplete)
        {
            this.onComplete = onComplete;

            if (didTryCompleteAndFailed)
            {
                onComplete();
            }
        }

        public bool GetResult()
        {
            var www = asyncOperation.webRequest;

            return !www.isNetworkError && !www.isHttpError;
        }
    }
}
