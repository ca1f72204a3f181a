/*
 * Keeps one ExecutorClient per identifier, and all access to the client map is serialized by
 * locking the map. An INVITE replaces any existing client. Other requests reuse the existing
 * client, or fail when none exists, except temporary-token requests, which get a client that is
 * removed after the single call. A timer evicts clients that have been idle longer than the
 * configured lifetime. The last POS CreateInvoiceLocal response per identifier is cached so a
 * later COLLECTFAILED request can fetch it without executing anything.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using si.renvilio.next.api_dll.helpers;
using si.renvilio.next.executor.models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace si.renvilio.next.api_dll.logic
{
    public class ExecutorController
    {
        /// <summary>
        /// Used by requests that are not persistent (stateless requests).
        /// </summary>
        private const string TEMPORARY_REQUEST_TOKEN = "temporary_token";

        /// <summary>
        /// Every read and write of this map happens inside lock(_clients), including in TimerTick,
        /// which runs on a timer thread.
        /// </summary>
        private readonly Dictionary<string, ExecutorClient> _clients = new Dictionary<string, ExecutorClient>();

        private ConcurrentDictionary<string, ExecutorResponse> _lastResponses = new ConcurrentDictionary<string, ExecutorResponse>();

        private readonly IConfiguration _configuration;

        private readonly ILogger<ExecutorController> _logger;

        private readonly TimeSpan _maxAge;

        private readonly Timer _terminator;

        public ExecutorController(IConfiguration configuration, ILogger<ExecutorController> logger)
        {
            _configuration = configuration;
            _logger = logger;
            // Executor:Lifetime is read in minutes, so a value of 30 allows 30 idle minutes.
            _maxAge = new TimeSpan(0, _configuration.GetValue<int>("Executor:Lifetime"), 0);
            // Executor:CleanupInterval is read in seconds. A due time of 0 fires the first tick
            // immediately.
            _terminator = new Timer(TimerTick, null, 0, _configuration.GetValue<int>("Executor:CleanupInterval") * 1000);
        }

        public ExecutorResponse Execute(ExecutorRequest request, string route = "...")
        {
            bool error = false;
            var executorIdentifier = ExecutorIdentifier.FromDllInfo(request.Info);

            ExecutorClient executor = null;

            lock (_clients)
            {
                // An INVITE disposes and drops the old client, so a fresh session always starts
                // with a new ExecutorClient.
                if (request.Method.Type == "INVITE" && HasClient(executorIdentifier))
                {
                    _clients[executorIdentifier].Dispose();
                    _clients.Remove(executorIdentifier);
                }

                if (HasClient(executorIdentifier))
                {
                    executor = _clients[executorIdentifier];
                    executor.LastAction = DateTime.Now;
                }
                else
                {
                    // A non-INVITE request with no live client is rejected, unless it carries the
                    // temporary token.
                    if (request.Method.Type == "INVITE" || request.Info.Token == TEMPORARY_REQUEST_TOKEN)
                    {
                        executor = new ExecutorClient
                        {
                            LastAction = DateTime.Now,
                            Logger = _logger
                        };

                        _clients.Add(executorIdentifier, executor);

                        _logger.LogInformation($"[{route}]: Adding client {StringHelpers.NormalizeToken(executorIdentifier)}");
                    }
                    else
                    {
                        error = true;
                    }
                }
            }

            if (error)
            {
                return new ExecutorResponse
                {
                    Success = false,
                    Message = "Please log in again. Your client has been terminated."
                };
            }
            else
            {
                // Wait if the client is busy
                while (executor.IsExecuting)
                {
                    // Polls every 100 ms outside the lock, so the map stays available to other
                    // requests while this one waits.
                    System.Threading.Thread.Sleep(100);
                }

                if (request.Method.Type == "COLLECTFAILED")
                {
                    // Returns the cached invoice response without executing. The entry stays in
                    // place, so repeated COLLECTFAILED requests return the same response.
                    if (_lastResponses.ContainsKey(executorIdentifier))
                    {
                        return _lastResponses[executorIdentifier];
                    }
                    else
                    {
                        return new ExecutorResponse
                        {
                            Success = true,
                            Message = "no unretrieved records",
                            Result = null
                        };
                    }
                }

                var result = executor.Execute(request);

                if (request.Method.Type == "POS" && request.Method.Subtype == "CreateInvoiceLocal")
                {
                    _lastResponses[executorIdentifier] = result;
                }

                // Temporary clients, and clients that failed with the message "Restart", are
                // dropped, so the next non-temporary request needs an INVITE.
                if(request.Info.Token == TEMPORARY_REQUEST_TOKEN || (!result.Success && result.Message == "Restart"))
                { 
                    lock (_clients) RemoveClient(executorIdentifier);
                }

                return result;
            }
        }

        public bool HasClient(string executorIdentifier)
        {
            lock (_clients) return _clients.ContainsKey(executorIdentifier);
        }

        private void TimerTick(object state)
        {
            lock (_clients)
            {
                var terminate = new List<string>();

                foreach (var client in _clients.Keys)
                {
                    if (DateTime.Now - _clients[client].LastAction > _maxAge)
                    {
                        terminate.Add(client);
                    }
                }

                // Keys are collected first because removing entries while enumerating Keys would
                // throw.
                terminate.ForEach(RemoveClient);
            }
        }

        private void RemoveClient(string executorIdentifier)
        {
            // Callers must hold the lock on _clients, and the identifier must still be present,
            // because the indexer throws otherwise.
            _logger.LogInformation($"[...]: Removing client {StringHelpers.NormalizeToken(executorIdentifier)}");
            _clients[executorIdentifier].Dispose();
            _clients[executorIdentifier] = null;
            _clients.Remove(executorIdentifier);
        }
    }
}
