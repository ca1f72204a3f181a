/*
 * Hands each executor an authenticated Renvilio instance while keeping started instances ready for
 * later requests. On first use it builds the shared dictionaries and an RTC interface, and starts
 * a guard instance on the default account. Each request's credentials are first checked by logging
 * the guard in. Then the executor's previous instance is killed, a buffered instance is taken or a
 * new one started, that instance is logged in, and a replacement is started on a background
 * thread. All state is static, so every BufferedRenvilioSpawner shares it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using jalsavia.Controllers;
using si.renvilio.next.common_proxy_standard.models;
using Microsoft.Extensions.Logging;

namespace jalsavia.renvilio
{
    public class BufferedRenvilioSpawner : IRenvilioSpawner
    {
        /// <summary>
        /// Buffering stops once this many free instances exist in total, counted across all
        /// executors.
        /// </summary>
        private static int desiredInstanceCount = 5;
        private static RTCPoolInterface rtcPoolInterface = null;
        private static Dictionary<string, RenvilioInstance> assignedInstances = null;
        /// <summary>
        /// Keyed by executor, so each executor holds at most one ready instance, and a second one
        /// prepared for it overwrites the first.
        /// </summary>
        private static Dictionary<string, RenvilioInstance> freeInstances = null;

        private static string loginGuardLock = "";
        /// <summary>
        /// Started on the default account and used only to test credentials and query the version;
        /// it is never assigned to an executor.
        /// </summary>
        private static RenvilioInstance loginGuard = null;
        private static string version = null;

        private ILogger _logger;

        public BufferedRenvilioSpawner(ILogger logger)
        {
            _logger = logger;
        }

        public string GetInstance(string executorIdentifier, DllInfo dllInfo)
        {
            // A null assignedInstances marks the spawner as uninitialized; checking it under
            // loginGuardLock lets only one request initialize.
            lock (loginGuardLock) if (assignedInstances == null) { 
                try
                {
                    assignedInstances = new Dictionary<string, RenvilioInstance>();
                    freeInstances = new Dictionary<string, RenvilioInstance>();
                    // This RTCPoolInterface is separate from the one in RenvilioInstanceManager.
                    // Credential checks go through this one, while invites and instance logins use
                    // the manager's.
                    rtcPoolInterface = new RTCPoolInterface();
                    lock (loginGuardLock)
                    {
                        if (loginGuard == null)
                        {
                            loginGuard = RenvilioInstanceManager.PrepareNewFreeInstanceDefaultAccount(); //this will be the first spawned renvilio!
                        }
                    }
                } catch (Exception ex)
                {
                    // The next request then runs initialization again and creates the dictionaries
                    // and the interface anew.
                    assignedInstances = null; //the next request initializes again
                    _logger.LogError("During initialization..."+ex.Message+ "\n" + ex.StackTrace);
                    throw new Exception("Initialization error"); //cannot go on if RTCPoolInterface fails to initialize
                }
                
            }


            try
            {
                // Credentials are tested on the guard before any instance is touched, so a
                // rejected login leaves the executor's current instance running.
                VerifyLoginCredentials(dllInfo);
            } catch (common.exceptions.RenvilioLoginException ex)
            {
                _logger.LogError(ex.Message + ex.StackTrace);
                throw ex;
            }

            // If the executor already had an instance, its stored DllInfo replaces the one in the
            // request, so the new instance keeps the earlier account settings.
            lock (assignedInstances) dllInfo = DisposeOldInstance(executorIdentifier, dllInfo);
            LogSomeInformation(dllInfo);
            RenvilioInstance resultingInstance = null;
            try
            {
                resultingInstance = TakeInstanceFromQueueOrStartNewIfEmpty(dllInfo, dllInfo.UserName, dllInfo.Password, executorIdentifier);
            } catch (common.exceptions.RenvilioLoginException ex)
            {
                _logger.LogInformation(ex.Message + ex.StackTrace);
                throw ex;
            }

            // For example, with 4 free instances in total, a request starts one more in the
            // background for this executor; at 5, none is started.
            if (freeInstances.Count < desiredInstanceCount)
            {
                _logger.LogInformation("Default assigned instance: " + RenvilioInstance.DefaultRenvilioArgs("unassigned"));
                //This call is async - returns immediately. Creates more free instances to acheive correct buffer size.
                AsyncBufferNewFreeInstance(resultingInstance.dllInfo, executorIdentifier); 
            }


            //Now when we have our free renvilio instance - we give the "link" to the user
            lock (assignedInstances) assignedInstances[executorIdentifier] = resultingInstance;
            _logger.LogInformation("Finished assigning");
            _logger.LogInformation("SOMEHOW - NO IDEA WHY, THIS STRING WILL NEVER BE LOGGED. WTF?");
                
            return resultingInstance.rtcGuid;
        }

        public string GetVersion()
        {
            // Once set, the answer is cached for the life of the process; a "FAILURE" string from
            // an unanswered request is cached the same way.
            if (version != null)
                return version;

            // Starts the guard if no GetInstance call has done so yet, so the version can be asked
            // before any instance is assigned.
            lock (loginGuardLock)
            {
                if (loginGuard == null)
                    loginGuard = RenvilioInstanceManager.PrepareNewFreeInstanceDefaultAccount(); //this will be the first spawned renvilio!
            }

            lock (loginGuardLock)
            {
                if (version != null)
                    return version;
                if (loginGuard != null)
                {
                    version = RenvilioInstanceManager.InstanceVersion(loginGuard);
                    return version;
                }
                    
            }
            return "NOT YET OPERATIONAL";
        }

        /// <returns>DllInfo for new renvilio</returns>
        private static DllInfo DisposeOldInstance(string executorIdentifier, DllInfo dllInfo)
        {
            // Kill and Dispose errors are swallowed so that an instance that has already exited is
            // still removed from the dictionary.
            if (assignedInstances.ContainsKey(executorIdentifier))
            {
                dllInfo = assignedInstances[executorIdentifier].dllInfo; //We need to prepare new instance with same account - closes the old after
                try
                {
                    assignedInstances[executorIdentifier].process.Kill(); //We HAVE to close the old instance
                }
                catch (Exception ex) { }
                try
                {
                    assignedInstances[executorIdentifier].process.Dispose(); //We HAVE to close the old instance
                }
                catch (Exception ex) { }
                assignedInstances.Remove(executorIdentifier);
            }
            return dllInfo;
        }

        private void VerifyLoginCredentials(DllInfo dllInfo)
        {
            // Locking the guard lets only one credential check use it at a time, since each check
            // logs the guard in as a different user.
            lock (loginGuard)
            {
                string res = rtcPoolInterface.ChangeUser(loginGuard.rtcGuid, dllInfo.UserName, dllInfo.Password);

                // The two known failure codes keep their own login error; any other reply that is
                // not "OK" is reported as an unknown login error.
                if (res != "OK")
                {
                    if (res == si.renvilio.next.common.exceptions.RenvilioException.LOGIN_USER_DOESNT_EXIST)
                        throw new common.exceptions.RenvilioLoginException(si.renvilio.next.common.exceptions.RenvilioException.GET_LOGIN_ERROR(si.renvilio.next.common.exceptions.RenvilioException.LOGIN_USER_DOESNT_EXIST));
                    if (res == si.renvilio.next.common.exceptions.RenvilioException.LOGIN_WRONG_PASSWORD)
                        throw new common.exceptions.RenvilioLoginException(si.renvilio.next.common.exceptions.RenvilioException.GET_LOGIN_ERROR(si.renvilio.next.common.exceptions.RenvilioException.LOGIN_WRONG_PASSWORD));
                    throw new common.exceptions.RenvilioLoginException(si.renvilio.next.common.exceptions.RenvilioException.GET_LOGIN_ERROR(si.renvilio.next.common.exceptions.RenvilioException.LOGIN_UNKNOWN_ERROR));
                }
            }
        }

        private RenvilioInstance TakeInstanceFromQueueOrStartNewIfEmpty(DllInfo info, string user, string pass, string executorIdentifier)
        {
            RenvilioInstance resultingInstance = null;
            lock (freeInstances)
            {
                // With no ready instance for this executor, a new one is started and invited right
                // here while freeInstances stays locked.
                if (!freeInstances.ContainsKey(executorIdentifier))
                {
                    resultingInstance = RenvilioInstanceManager.PrepareNewFreeInstance(info); //No instance assigned to this queue - we have no other choice but to prepare a new renvilio instance
                }
                else
                {
                    resultingInstance = freeInstances[executorIdentifier]; //Now we take one renvilio from the queue...
                    freeInstances.Remove(executorIdentifier);
                    // The taken instance was started with the DllInfo of an earlier request. It is
                    // relabelled with the current one and then logged in with the given user and
                    // password.
                    resultingInstance.dllInfo = info;
                }
            }
            RenvilioInstanceManager.AuthenticateInstance(resultingInstance, user, pass);
            return resultingInstance;
        }

        private static void AsyncBufferNewFreeInstance(DllInfo info, string executorIdentifier)
        {
            // The thread keeps freeInstances locked while the process starts and is invited, so
            // takes for any executor wait until it finishes.
            Thread thread = new Thread(delegate ()
            {
                lock (freeInstances)
                {
                    RenvilioInstance newFreeInstance = RenvilioInstanceManager.PrepareNewFreeInstance(info);
                    freeInstances[executorIdentifier] = newFreeInstance;
                }
            });
            thread.Start();
        }

        private void LogSomeInformation(DllInfo dllInfo)
        {
            _logger.LogInformation("dllinfo: "+dllInfo.ToString());
            // The password field is masked before the argument line is logged.
            _logger.LogInformation("Assigned renvilio instance: " + RenvilioInstance.MaskPassword(RenvilioInstance.CreateRenvilioArgs(dllInfo, "unassigned")));
        }
    }
}
