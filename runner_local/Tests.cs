/*
 * Calls GET api/test on each core service at localhost, in list order, and logs each answer; the
 * first service that fails is logged and its name is passed to Program.DisplayErrorAndExit.
 */
using System;
using si.renvilio.next.common.configuration;
using si.renvilio.next.common.logging;
using si.renvilio.next.common.networking;

namespace si.renvilio.next.runner_local
{
    public static class Tests
    {
        /// <summary>
        /// Checks that each service answers GET api/test; one that does not ends the program.
        /// </summary>
        public static void RunTests()
        {
            foreach (var project in Globals._coreProjects)
            {
                try
                {
                    // Key "ApiDll" reads the setting "ApiDllAddress:Port".
                    var address = "http://localhost:" + AppSettings.Get<string>(project.Key + "Address:Port");
                    Logger.Log("Tests", project.Name + ": " + Http.Request(address, "api/test", "Get", null).GetAwaiter().GetResult());
                }
                catch (Exception e)
                {
                    Logger.Log("Tests", project.Name + " does not answer: " + e.Message);
                    Program.DisplayErrorAndExit(project.Name);
                }
            }
        }
    }
}
