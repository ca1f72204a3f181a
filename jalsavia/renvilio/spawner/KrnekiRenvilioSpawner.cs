/*
 * Hands every executor the same single peer with the fixed id "KRNEKI". The first call invites it
 * without starting any process, and later calls return the stored id; DllInfo is ignored.
 */
using jalsavia.Controllers;
using si.renvilio.next.common_proxy_standard.models;

namespace jalsavia.renvilio.spawner
{
    public class KrnekiRenvilioSpawner : IRenvilioSpawner
    {

        /// <summary>
        /// Static, so it survives the new spawner that PoolController creates on every request in
        /// this mode.
        /// </summary>
        private static RenvilioInstance currentInstance; 
        public KrnekiRenvilioSpawner()
        {

        }

        public string GetInstance(string executorIdentifier, DllInfo info)
        {

            // If the invite throws, nothing is stored and the next call tries again.
            if(currentInstance == null)
            {
                RenvilioInstance instance = RenvilioInstance.InstanceWithKRNEKI();
                RenvilioInstanceManager.InviteRenvilioInstance(instance);
                currentInstance = instance; //only an invited instance is kept
            }
            
            return currentInstance.rtcGuid;
        }

        public string GetVersion()
        {
            return "NOT SUPPORTED ON KRNEKI";
        }
    }
}
