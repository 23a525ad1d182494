// Stand-in for UnboundLib's networking: RPCs by name. Offline there is nobody else, so
// RPC_Others sends nothing.
using System;

namespace UnboundLib
{
    public static class NetworkingManager
    {
        public static void RPC_Others(Type targetType, string methodName, params object[] data) { }
    }
}

namespace UnboundLib.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public class UnboundRPC : Attribute { }
}
