// Stand-in for UnboundLib's networking: RPCs by name. Offline there is nobody else, so
// RPC_Others sends nothing and RPC runs the method here only.
using System;
using System.Reflection;

namespace UnboundLib
{
    public static class NetworkingManager
    {
        public static void RPC_Others(Type targetType, string methodName, params object[] data) { }

        public static void RPC(Type targetType, string methodName, params object[] data)
        {
            MethodInfo m = targetType.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            m.Invoke(null, data);
        }
    }
}

namespace UnboundLib.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public class UnboundRPC : Attribute { }
}
