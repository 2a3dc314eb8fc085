/*
 * Collects logs of one type and posts them through the injected network service, leaving the
 * endpoint and body encoding to subclasses. Callers either send a list directly, synchronously or
 * with a callback, or enqueue it. Each frame, LateUpdate drains the queue into one asynchronous
 * request while no earlier such request is pending. Failed batches are kept and merged into the
 * next request, with the oldest retried logs dropped first when retried plus new logs would exceed
 * fifty.
 */
namespace LogModules.LogSender
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Zenject;

    public abstract class LogSender<T> : MonoBehaviour, ILogSender<T>
    {
        /// <summary>
        /// Cap on retried plus new logs in one LateUpdate request; only retried logs are trimmed to
        /// meet it, and new logs are always sent in full.
        /// </summary>
        private const int MAX_RETRY_LOGS_PER_REQUEST = 50;

        private readonly List<T> _newLogs = new List<T>();
        private readonly List<T> _logsToRetry = new List<T>();
        protected string ElementId { get; private set; }
        /// <summary>
        /// Running count of dropped retry logs, reported in warnings and reset after any successful
        /// LateUpdate send.
        /// </summary>
        private int _totalDiscardedLogs = 0;
        /// <summary>
        /// Set while a LateUpdate request is in flight so only one runs at a time; cleared in
        /// OnLogsSent.
        /// </summary>
        private bool _sending = false;

        protected INetwork _network;
        protected API _api;
        private IHttpHeadersFactory _httpHeadersFactory;

        [Inject]
        protected void Init(INetwork network, API api, ISessionInfo sessionInfo, IHttpHeadersFactory httpHeadersFactory)
        {
            this._network = network;
            this._api = api;
            this.ElementId = sessionInfo.ElementId;
            this._httpHeadersFactory = httpHeadersFactory;
        }

        protected IHttpHeaders GetAdditionalHeaders()
        {
            var headers = new Dictionary<string, List<string>>()
            {
                { "Content-Type", new List<string>() { "application/json" } }
            };

            return this._httpHeadersFactory.Create(headers);
        }

        protected abstract string BuildRequestURI();
        protected abstract byte[] FillRequestPost(List<T> logs);

        public bool Send(List<T> logs)
        {
            // Null or empty input counts as a failed send and makes no request.
            if (logs == null || logs.Count == 0)
            {
                return false;
            }

            var success = false;

            try
            {
                // Exceptions from building the URI or body, or from the request itself, are logged
                // and reported as false.
                success = this._network.SendRequest(this.BuildRequestURI(), MethodType.POST, this.FillRequestPost(logs),
                    this.GetAdditionalHeaders()).StatusDone;
            }
            catch (Exception e)
            {
                Logger.LogError("Could not send " + logs.Count + " logs!\n" + e);
            }

            return success;
        }

        public void SendAsync(List<T> logs, Action<bool> onDone)
        {
            if (logs == null || logs.Count == 0)
            {
                // The callback is still invoked on empty input and on exceptions, so a caller
                // waiting on it, such as LateUpdate, learns of the failure.
                onDone?.Invoke(false);
                return;
            }

            try
            {
                this._network.SendRequestAsync(this.BuildRequestURI(), (r) =>
                {
                    onDone?.Invoke(r.StatusDone);
                }, Priority.NORMAL, MethodType.POST, FillRequestPost(logs), -1, GetAdditionalHeaders());
            }
            catch (Exception e)
            {
                Logger.LogError("Could not send " + logs.Count + " logs!\n" + e);
                onDone?.Invoke(false);
            }
        }

        public void Enqueue(List<T> logs)
        {
            if (logs == null || logs.Count == 0)
            {
                return;
            }

            this._newLogs.AddRange(logs);
        }

        private void LateUpdate()
        {
            if (this._sending)
            {
                return;
            }

            var logsToSend = new List<T>();

            if (this._logsToRetry.Count > 0)
            {
                // Number of oldest retry logs to drop so retries plus new logs total fifty: with
                // 30 new and 40 to retry it is 20, keeping the last 20 retries; with 60 new and 10
                // to retry it is 20, dropping all retries.
                var maxNewLogIndex = this._newLogs.Count + this._logsToRetry.Count - MAX_RETRY_LOGS_PER_REQUEST;

                if (maxNewLogIndex <= 0)
                {
                    logsToSend.AddRange(this._logsToRetry);
                }
                else if (maxNewLogIndex < this._logsToRetry.Count)
                {
                    logsToSend.AddRange(this._logsToRetry.GetRange(maxNewLogIndex, this._logsToRetry.Count - maxNewLogIndex));
                    this._totalDiscardedLogs += maxNewLogIndex;
                    
                    Logger.LogWarning("Failed to send " + this._logsToRetry.Count + " logs. Will retry " + logsToSend.Count + " of them, " + maxNewLogIndex + " will be discarded! Total discarded logs until now: " + this._totalDiscardedLogs);
                }
                else
                {
                    this._totalDiscardedLogs += this._logsToRetry.Count;
                    
                    Logger.LogWarning("Failed to send " + this._logsToRetry.Count + " logs. They will be discarded! Total discarded logs until now: " + this._totalDiscardedLogs);
                }

                this._logsToRetry.Clear();
            }

            logsToSend.AddRange(this._newLogs);

            this._newLogs.Clear();

            if (logsToSend.Count == 0)
            {
                return;
            }

            try
            {
                this._sending = true;

                // The callback captures this batch so a failure can requeue exactly these logs for
                // a later frame.
                this.SendAsync(logsToSend, (status) => { this.OnLogsSent(status, logsToSend); });
            }
            catch (Exception e)
            {
                Logger.LogError("Could not send " + logsToSend.Count + " logs!\n" + e);
            }
        }

        private void OnLogsSent(bool success, List<T> logs)
        {
            this._sending = false;

            if (success)
            {
                this._totalDiscardedLogs = 0;
                return;
            }

            // Failed logs wait in the retry list and are merged, possibly trimmed, into the next
            // LateUpdate request.
            this._logsToRetry.AddRange(logs);
        }
    }
}
