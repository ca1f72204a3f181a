/*
 * Wraps one Renvilio peer: its process, its id on the RTC channel and the account data it was
 * started with. Account and default-account instances start Renvilio.exe with a "###"-separated
 * argument line. They also append the process id to a shared text file, which
 * RenvilioInstanceManager reads to kill leftovers. The KRNEKI variant starts nothing and uses a
 * fixed peer id.
 */
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;

using Microsoft.Extensions.Configuration;
using si.renvilio.next.common.biro;
using si.renvilio.next.common_proxy_standard.models;

using jalsavia.Controllers;

namespace jalsavia.renvilio
{
    public class RenvilioInstance
    {
        public Process process;
        public string rtcGuid;
        public DllInfo dllInfo;
        /// <summary>
        /// A relative path, so it resolves against the service's current working directory.
        /// </summary>
        public static String process_id_file = "open_renvilio_processes.txt";
        private static readonly object processIdFileLock = new object();

        private RenvilioInstance(DllInfo info)
        {
            if (info == null)
                throw new Exception("DllInfo was null when trying to start RenvilioInstance");
            
            // The peer id is the first 15 characters of a new GUID; it is passed in the arguments
            // so RTC messages can be addressed to this process.
            rtcGuid = Guid.NewGuid().ToString().Substring(0, 15);
            dllInfo = info;

            StartRenvilioProcess(CreateRenvilioArgs(dllInfo, rtcGuid));
            SaveRenvilioPidToFile();
        }

        private RenvilioInstance() {}

        public static RenvilioInstance InstanceWithAccount(DllInfo info)
        {
            return new RenvilioInstance(info);
        }

        public static RenvilioInstance InstanceWithDefaultAccount()
        {
            RenvilioInstance instance = new RenvilioInstance();
            instance.rtcGuid = Guid.NewGuid().ToString().Substring(0, 15);
            
            String defaultArgs = DefaultRenvilioArgs(instance.rtcGuid);
            instance.StartRenvilioProcess(defaultArgs);
            instance.SaveRenvilioPidToFile();

            return instance;
        }

        public static RenvilioInstance InstanceWithKRNEKI()
        {
            RenvilioInstance instance = new RenvilioInstance();
            // No process is started, so process stays null.
            instance.rtcGuid = "KRNEKI";
            return instance;
        }

        private void SaveRenvilioPidToFile()
        {
            lock (processIdFileLock)
            {
                string open_proc_ids = "";
                if (File.Exists(RenvilioInstance.process_id_file))
                    open_proc_ids = File.ReadAllText(RenvilioInstance.process_id_file);
                // Ids are separated by spaces, for example " 4120 5532" after two starts; the
                // leading blank entry is skipped when the file is read back.
                open_proc_ids = open_proc_ids + " " + this.process.Id;
                File.WriteAllText(RenvilioInstance.process_id_file, open_proc_ids);
            }
        }

        private void StartRenvilioProcess(String args)
        {
            // The configured renvilio_path takes precedence; the registry value "Pot" is used only
            // when that is null or empty.
            string path = PoolController._config.GetValue("renvilio_path", (string)null);

            if (string.IsNullOrEmpty(path))
            {
                path = BiroRegistry.Get("Pot");
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new Exception("pot do datotek neither in configuration nor registry! Please put it there!");
            }

            Console.WriteLine("Starting instance: args={0} pot={1}", MaskPassword(args), path);
            // Verb "runAs" takes effect only with UseShellExecute true, and it asks Windows to
            // start the program elevated.
            process = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = Path.Combine(path, "Renvilio.exe"),
                    Arguments = args,
                    Verb = "runAs",
                    UseShellExecute = true,
                    RedirectStandardInput = false,
                    RedirectStandardOutput = false 
                }
            };
            try
            {
                process.Start();
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                throw new Exception("Renvilio.exe could not be started "+ex.Message);
            }
        }

        /// <summary>
        /// Fifteen leading hashes give five empty fields, so splitting on "###" yields "", "", "",
        /// "", "", mode, "", guid, "". This puts the mode and peer id at the same indexes, 5 and 7,
        /// as in CreateRenvilioArgs.
        /// </summary>
        public static String DefaultRenvilioArgs(String rtcGuid)
        {
            return String.Format("###############{0}######{1}###", PoolController.RENVILIO_MODE, rtcGuid);
        }

        public static String CreateRenvilioArgs(DllInfo info, String rtcGuid)
        {
            return String.Format("###{0}###{1}###{2}###{3}###{4}###{5}###{6}###",
                info.UserName, 
                info.Password, 
                info.PoslovnoLeto,
                info.SqlServer,
                PoolController.RENVILIO_MODE,
                info.TaxNumber,
                rtcGuid
            );
        }

        /// <summary>
        /// Field 2 is the password: "###ana###secret###…" becomes "###ana###***###…". Default
        /// arguments have an empty field 2 and stay unchanged.
        /// </summary>
        internal static String MaskPassword(String args)
        {
            if (string.IsNullOrEmpty(args))
                return args;
            string[] parts = args.Split(new[] { "###" }, StringSplitOptions.None);
            if (parts.Length > 2 && parts[2].Length > 0)
                parts[2] = "***";
            return string.Join("###", parts);
        }
    }
}
