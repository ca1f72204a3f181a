/*
 * Sends each request as a "DLL" message on the BiroRTC bus to one Renvilio instance, then blocks
 * until its answer comes back or 60 seconds pass. The first Execute asks jalsavia's pool over HTTP
 * for the instance guid and keeps it. Each request gets a short id, and a TaskCompletionSource
 * waits under that id in _waiting. RtcMessageReceived completes and removes that entry when a
 * matching "RES" message arrives. The constructor starts the bus and Dispose stops it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using common.exceptions;
using Microsoft.Extensions.Logging;
using si.renvilio.next.api_dll.logic;
using si.renvilio.next.common.configuration;
using si.renvilio.next.common.exceptions;
using si.renvilio.next.common.networking;
using si.renvilio.next.common.serialization;
using si.renvilio.next.common_proxy_standard.models;
using si.renvilio.next.executor.models;
using si.renvilio.rtc;
using si.renvilio.rtc.common;

namespace si.renvilio.next.executor
{
    /// <summary>
    /// Runs a user's requests in the Renvilio instance that jalsavia assigns to the user, over the BiroRTC bus.
    /// </summary>
    public class Executor : IDisposable
    {
        private static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Concurrent because both Execute and the bus handler add or remove entries.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaskCompletionSource<string>> _waiting =
            new ConcurrentDictionary<string, TaskCompletionSource<string>>();

        private readonly ILogger _logger;
        private readonly BiroRTC _rtc = new BiroRTC();
        /// <summary>
        /// Null until jalsavia answers; a failed GetInstance leaves it null, so the next Execute
        /// asks again.
        /// </summary>
        private string _instance;

        public Executor(ILogger logger)
        {
            _logger = logger;
            _rtc.MessageReceived += RtcMessageReceived;
            _rtc.Start();
        }

        /// <exception cref="RenvilioLoginException">jalsavia refused the login.</exception>
        public ExecutorResponse Execute(ExecutorRequest request)
        {
            if (_instance == null)
            {
                _instance = GetInstance(request.Info);
                _logger.LogInformation($"Executor: Renvilio instance {_instance}");
            }

            // Ten characters of a guid string, e.g. "3f2b8c1a-9"; it never holds '|', which
            // separates the command's fields.
            string id = Guid.NewGuid().ToString().Substring(0, 10);
            var answer = new TaskCompletionSource<string>();
            // Registered before Send so that an answer arriving at once finds its entry.
            _waiting[id] = answer;
            _rtc.Send(new BiroRTCMessage
            {
                type = "DLL",
                command = $"REQ|{_instance}|{id}|",
                arguments = Serializer.ToJson(request)
            });

            if (!answer.Task.Wait(TIMEOUT))
            {
                // After this, a late answer finds no entry and is dropped.
                _waiting.TryRemove(id, out _);
                throw new TimeoutException($"Renvilio instance {_instance} did not answer {request.Method.Type}.");
            }

            return ExecutorResponse.FromJson(answer.Task.Result);
        }

        public void Dispose()
        {
            _rtc.Stop();
        }

        private static string GetInstance(DllInfo info)
        {
            string url = $"{AppSettings.Get<string>("JalsaViaAddress:Scheme")}://{AppSettings.Get<string>("JalsaViaAddress:Host")}:" +
                         $"{AppSettings.Get<string>("JalsaViaAddress:Port")}";
            var headers = new Dictionary<string, string>
            {
                ["executorIdentifier"] = ExecutorIdentifier.FromDllInfo(info),
                ["info"] = Serializer.ToJson(info)
            };
            try
            {
                // Trim('"') strips the JSON string quotes, so "\"g1\"" becomes g1.
                return Http.Request(url, "api/pool/get-instance", "Get", headers).GetAwaiter().GetResult().Trim('"');
            }
            catch (MessageCodeException e) when (e.Code == 400)
            {
                // Only a 400 from jalsavia becomes a login error; other failures pass through.
                throw new RenvilioLoginException(e.Message);
            }
        }

        private void RtcMessageReceived(BiroRTCMessage message)
        {
            // "RES|g1|3f2b8c1a-9|" splits into RES, g1, 3f2b8c1a-9 and an empty last field.
            string[] command = message.command.Split('|');
            // TryRemove comes last, so an entry is taken only for an answer of this instance.
            if (message.type == "DLL" && command[0] == "RES" && command[1] == _instance &&
                _waiting.TryRemove(command[2], out var answer))
            {
                answer.SetResult(message.arguments);
            }
        }
    }
}
