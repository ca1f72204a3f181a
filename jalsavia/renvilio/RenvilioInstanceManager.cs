/*
 * Starts instances and drives them over one static RTCPoolInterface. New instances are started and
 * must answer an invite, logins are done with a ChangeUser request, and versions are queried the
 * same way. It also kills Renvilio processes recorded in the process id file from an earlier run,
 * then deletes that file.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;

using si.renvilio.next.common_proxy_standard.models;
using si.renvilio.next.common.exceptions;
using common.exceptions;

namespace jalsavia.renvilio
{
    public class RenvilioInstanceManager
    {
        /// <summary>
        /// Created when the class is first used, which also starts its BiroRTC connection.
        /// </summary>
        public static RTCPoolInterface rtcPoolInterface = new RTCPoolInterface();

        public static RenvilioInstance PrepareNewFreeInstanceDefaultAccount()
        {
            RenvilioInstance instance = RenvilioInstance.InstanceWithDefaultAccount();
            InviteRenvilioInstance(instance);
            return instance;
        }

        public static RenvilioInstance PrepareNewFreeInstance(DllInfo info)
        {
            RenvilioInstance instance = RenvilioInstance.InstanceWithAccount(info);
            InviteRenvilioInstance(instance);
            return instance;
        }

        public static void AuthenticateInstance(RenvilioInstance resultingInstance, String user, String pass)
        {
            string res = rtcPoolInterface.ChangeUser(resultingInstance.rtcGuid, user, pass);

            // "OK" means logged in. The two known failure codes keep their own login error, and
            // any other reply, including "FAILURE" after all retries, becomes an unknown login
            // error.
            if (res != "OK")
            {
                if (res == RenvilioException.LOGIN_USER_DOESNT_EXIST)
                    throw new RenvilioLoginException(RenvilioException.GET_LOGIN_ERROR(RenvilioException.LOGIN_USER_DOESNT_EXIST));
                if (res == RenvilioException.LOGIN_WRONG_PASSWORD)
                    throw new RenvilioLoginException(RenvilioException.GET_LOGIN_ERROR(RenvilioException.LOGIN_WRONG_PASSWORD));
                throw new RenvilioLoginException(RenvilioException.GET_LOGIN_ERROR(RenvilioException.LOGIN_UNKNOWN_ERROR));
            }
        }

        public static string InstanceVersion(RenvilioInstance instance)
        {
            return rtcPoolInterface.Version(instance.rtcGuid);
        }

        public static void InviteRenvilioInstance(RenvilioInstance instance)
        {
            string res = rtcPoolInterface.Invite(instance.rtcGuid);
            // Only the exact reply "INVITE" is accepted. The null-conditional kill covers the
            // KRNEKI instance, which has no process.
            if (res != "INVITE")
            {
                instance.process?.Kill(); //it is neither used nor stored
                throw new RenvilioLoginException(RenvilioException.GET_LOGIN_ERROR(RenvilioException.LOGIN_INVITE_FAILED));
            }
        }

        public static void KillRemainingRenvilios()
        {
            if (File.Exists(RenvilioInstance.process_id_file))
            {
                var open_proc_ids = File.ReadAllText(RenvilioInstance.process_id_file);

                // Blank entries are skipped. An entry that is not a number, or whose process has
                // exited, throws and is only reported to the console.
                open_proc_ids.Split(" ")
                    .ToList().Where(x => !string.IsNullOrWhiteSpace(x))
                    .ToList().ForEach(x =>
                {
                    try
                    {
                        Process process = Process.GetProcessById(int.Parse(x));
                        if (process.ProcessName == "Renvilio") //the id may since belong to another program
                            process.Kill();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Renvilio process {0} was not killed: {1}", x, ex.Message);
                    }
                });

                // Deleted after the kills, so ids from this run are written to a fresh file.
                File.Delete(RenvilioInstance.process_id_file);
            }
        }

    }
}
