/*
 * Sends requests over BiroRTC to Renvilio instances and waits for their replies, matched by a
 * short request id. Each request is a "DLL" message with command "REQ|peer|id|" and the action in
 * its arguments. The receive handler matches "RES" replies by the id in the third field and stores
 * their arguments for the waiting sender. Public methods retry up to 40 times at 3 seconds each,
 * so a call can block its thread about two minutes before returning "FAILURE". The lock on
 * waitingIds guards all three collections, which the sender threads and the receive callback
 * share.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

using si.renvilio.rtc;
using si.renvilio.rtc.common;

namespace jalsavia
{
    public class RTCPoolInterface
    {
        private BiroRTC _rtc;
        /// <summary>
        /// Ids of requests still awaiting a reply; a reply whose id is not listed here is dropped.
        /// </summary>
        private List<string> waitingIds = new List<string>();
        private Dictionary<string, string> results = new Dictionary<string, string>();
        private Dictionary<string, bool> resultArrived = new Dictionary<string, bool>();

        /// <summary>
        /// Handlers are attached before Start; join, leave and timeout notifications are received
        /// but ignored.
        /// </summary>
        public RTCPoolInterface()
        {
            _rtc = new BiroRTC();
            _rtc.MessageReceived += new EhComMessage(rtc_MessageReceived);
            _rtc.PeerJoined += new EhComPeerNotification((guid) => { });
            _rtc.PeerLeft += new EhComPeerNotification((guid) => { });
            _rtc.PeerTimeout += new EhComPeerNotification((guid) => { });
            _rtc.Start();
        }

        public string Version(string guid)
        {
            string res = "";
            for (int i = 0; i < 40; i++)
            {
                res = SendVersion(guid);
                // A "WAIT" reply and an unanswered try ("TIMEOUT") both lead to another try; any
                // other reply is returned as it is.
                if (res != "TIMEOUT" && res != "WAIT")
                    return res;
            }
            return "FAILURE";
        }

        public string Invite(string guid)
        {
            string res = "";
            for (int i = 0; i < 40; i++)
            {
                res = SendInvite(guid);
                if (res != "TIMEOUT" && res != "WAIT")
                    return res;
            }
            return "FAILURE";
        }

        public string ChangeUser(string guid, string username, string password)
        {
            string res = "";
            for (int i = 0; i < 40; i++)
            {
                res = SendChangeUser(guid, username, password);
                if (res != "TIMEOUT" && res != "WAIT")
                {
                    // Both "OK" and "INVITE" count as a successful login and are reported as "OK",
                    // so callers only need to compare with "OK".
                    if (res == "OK" || res =="INVITE")
                        return "OK";
                    return res;
                }    
            }
            return "FAILURE";
        }

        private string SendVersion(string guid)
        {
            BiroRTCMessage rtcmsg = new BiroRTCMessage();
            rtcmsg.type = "DLL";
            // The id is the first 10 characters of a new GUID string, for example "3f2a9c1e-7",
            // which includes the first hyphen.
            string id = Guid.NewGuid().ToString().Substring(0, 10);
            rtcmsg.command = $"REQ|{guid}|{id}|";
            rtcmsg.arguments = "VERZIJA";
            lock (waitingIds) waitingIds.Add(id);
            _rtc.Send(rtcmsg);
            // The reply is checked only after the full 3 seconds, so even a fast reply waits out
            // the sleep.
            Thread.Sleep(3000);
            lock (waitingIds)
            {
                waitingIds.Remove(id); //a late reply to this request is not taken for the next one
                if (resultArrived.ContainsKey(id) && resultArrived[id] == true)
                {
                    string res = results[id];
                    resultArrived.Remove(id);
                    results.Remove(id);
                    return res;
                }
            }
            return "TIMEOUT";
        }

        private string SendInvite(string guid)
        {
            BiroRTCMessage rtcmsg = new BiroRTCMessage();
            rtcmsg.type = "DLL";
            string id = Guid.NewGuid().ToString().Substring(0, 10);
            rtcmsg.command = $"REQ|{guid}|{id}|";
            rtcmsg.arguments = "INVITE";
            lock (waitingIds) waitingIds.Add(id);
            _rtc.Send(rtcmsg);
            Thread.Sleep(3000);
            lock (waitingIds)
            {
                waitingIds.Remove(id); //a late reply to this request is not taken for the next one
                if (resultArrived.ContainsKey(id) && resultArrived[id] == true)
                {
                    string res = results[id];
                    resultArrived.Remove(id);
                    results.Remove(id);
                    return res;
                }
            }
            return "TIMEOUT";
        }

        private string SendChangeUser(string guid, string username, string password)
        {
            BiroRTCMessage rtcmsg = new BiroRTCMessage();
            rtcmsg.type = "DLL";
            string id = Guid.NewGuid().ToString().Substring(0, 10);
            rtcmsg.command = $"REQ|{guid}|{id}|";
            rtcmsg.arguments = $"ChangeUser|{username}|{password}|";
            lock (waitingIds) waitingIds.Add(id);
            _rtc.Send(rtcmsg);
            Thread.Sleep(3000);
            lock (waitingIds)
            {
                waitingIds.Remove(id); //a late reply to this request is not taken for the next one
                if (resultArrived.ContainsKey(id) && resultArrived[id] == true)
                {
                    string res = results[id];
                    resultArrived.Remove(id);
                    results.Remove(id);
                    return res;
                }
            }
            return "TIMEOUT";
        }

        private void rtc_MessageReceived(BiroRTCMessage message)
        {
            if (message.type != "DLL")
                return;
            string[] cmdparts = message.command.Split('|');
            if (cmdparts[0] != "RES")
                return;
            lock (waitingIds)
            {
                // The id must still be in waitingIds, so replies to requests that already gave up
                // are ignored.
                if (!waitingIds.Any(x => x == cmdparts[2]))
                    return;
                string id = waitingIds.Find(x => x == cmdparts[2]);
                waitingIds.Remove(id);
                results[id] = message.arguments;
                resultArrived[id] = true;
            }
        }

    }
}
