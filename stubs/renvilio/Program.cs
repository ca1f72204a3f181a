// STAND-IN for Renvilio.exe, the Windows accounting program that Renvilio Next talks to. It is not Renvilio:
// it joins the BiroRTC bus under the guid in its arguments and answers the "DLL" messages addressed to it
// from plain files in its data folder (stubs/renvilio/data):
// INVITE, VERZIJA (version.txt), ChangeUser (users.txt, lines "user|password") and executor requests, whose
// Result is the text of the file <Type>_<Subtype>_<Content type>.txt, <Type>_<Subtype>.txt or <Type>.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using si.renvilio.next.common.build;
using si.renvilio.next.common.exceptions;
using si.renvilio.next.common.serialization;
using si.renvilio.next.executor.models;
using si.renvilio.rtc;
using si.renvilio.rtc.common;

namespace renvilio_stub
{
    public static class Program
    {
        private static readonly BiroRTC _rtc = new BiroRTC();
        private static string _guid;
        private static string _data;

        public static void Main(string[] args)
        {
            // ###user###password###year###sqlserver###mode###taxnumber###guid### or ###############mode######guid###
            _guid = string.Join(" ", args).Split(new[] { "###" }, StringSplitOptions.RemoveEmptyEntries).Last();
            _data = Path.Combine(Build.SolutionPath, "..", "stubs", "renvilio", "data");
            _rtc.MessageReceived += MessageReceived;
            _rtc.Start();
            Console.WriteLine($"Renvilio stand-in {_guid} is on the BiroRTC bus, data in {Path.GetFullPath(_data)}");
            Thread.Sleep(Timeout.Infinite);
        }

        private static void MessageReceived(BiroRTCMessage message)
        {
            string[] command = message.command.Split('|');
            if (message.type != "DLL" || command[0] != "REQ" || command[1] != _guid)
            {
                return;
            }

            string answer = Answer(message.arguments);
            Console.WriteLine($"{command[2]}: answered {answer.Length} characters");
            _rtc.Send(new BiroRTCMessage { type = "DLL", command = $"RES|{_guid}|{command[2]}|", arguments = answer });
        }

        private static string Answer(string arguments)
        {
            if (arguments == "INVITE")
            {
                return "INVITE";
            }

            if (arguments == "VERZIJA")
            {
                return File.ReadAllText(Path.Combine(_data, "version.txt")).Trim();
            }

            if (arguments.StartsWith("ChangeUser|"))
            {
                string[] login = arguments.Split('|');
                string user = File.ReadAllLines(Path.Combine(_data, "users.txt")).FirstOrDefault(u => u.Split('|')[0] == login[1]);
                if (user == null)
                {
                    return RenvilioException.LOGIN_USER_DOESNT_EXIST;
                }

                return user.Split('|')[1] == login[2] ? "OK" : RenvilioException.LOGIN_WRONG_PASSWORD;
            }

            var request = Serializer.FromJson<ExecutorRequest>(arguments);
            string[] names = { request.Method.Type, request.Method.Subtype, request.Content?.GetValueOrDefault("type")?.ToString() };
            for (int i = names.Length; i > 0; i--)
            {
                string file = Path.Combine(_data, string.Join("_", names.Take(i)) + ".txt");
                if (names.Take(i).All(n => !string.IsNullOrEmpty(n)) && File.Exists(file))
                {
                    Console.WriteLine($"{request.Method.Type}: {Path.GetFileName(file)}");
                    string result = File.ReadAllText(file).Replace("{DataFolder}", Path.GetFullPath(_data));
                    return new ExecutorResponse { Success = true, Result = result }.ToJson();
                }
            }

            return new ExecutorResponse { Success = false, Message = $"Renvilio stand-in has no data file for {string.Join("_", names)}" }.ToJson();
        }
    }
}
