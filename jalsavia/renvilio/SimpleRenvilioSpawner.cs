/*
 * Gives each executor a freshly started Renvilio instance on every request, with no buffering and
 * no login step after the invite. The whole assignment runs under one lock, so requests are
 * handled one at a time, each waiting for the process start and invite.
 */
using jalsavia.Controllers;
using common.exceptions;
using si.renvilio.next.common_proxy_standard.models;
using System;
using System.Collections.Generic;

namespace jalsavia.renvilio
{
    public class SimpleRenvilioSpawner:IRenvilioSpawner
    {
        private static Dictionary<string, RenvilioInstance> assignedInstances;
        private static object assignedInstancesLock = new object();

        public SimpleRenvilioSpawner()
        {
        }

        public string GetInstance(string executorIdentifier, DllInfo info)
        {
            lock (assignedInstancesLock)
            {
                // Created lazily, inside the lock, on the first request.
                if (assignedInstances == null)
                    assignedInstances = new Dictionary<string, RenvilioInstance>();
                // An earlier instance for the same executor is killed, and its DllInfo replaces
                // the one in the request.
                info = DisposeOldInstance(executorIdentifier, info);
                RenvilioInstance resultingInstance = RenvilioInstanceManager.PrepareNewFreeInstance(info);
                assignedInstances[executorIdentifier] = resultingInstance;
                return resultingInstance.rtcGuid;
            }
        }

        public string GetVersion()
        {
            // Fixed text; no instance is queried.
            return "NOT SUPPORTED ON GLOBAL";
        }
        private static DllInfo DisposeOldInstance(string executorIdentifier, DllInfo dllInfo)
        {
            if (assignedInstances.ContainsKey(executorIdentifier))
            {
                dllInfo = assignedInstances[executorIdentifier].dllInfo; //We need to prepare new instance with same account - closes the old after
                try
                {
                    assignedInstances[executorIdentifier].process.Kill(); //We HAVE to close the old instance
                } catch (Exception ex) { }
                try
                {
                    assignedInstances[executorIdentifier].process.Dispose(); //We HAVE to close the old instance
                }
                catch (Exception ex) { }
                assignedInstances.Remove(executorIdentifier);
            }
            return dllInfo;
        }
    }
}
