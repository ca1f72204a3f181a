/*
 * The contract every spawner keeps: assign an instance to an executor, and report the Renvilio
 * version.
 */
using si.renvilio.next.common_proxy_standard.models;

namespace jalsavia.renvilio
{
    public interface IRenvilioSpawner
    {
        string GetInstance(string executorIdentifier, DllInfo info);

        string GetVersion();
    }
}
