using System;

namespace VPN.proxy
{
    public static class EnvironmentVariableHelper
    {
        // Set in this process, so that the programs it starts inherit it.
        public static void SetProcessEnvironmentVariable(string name, string value)
        {
            Environment.SetEnvironmentVariable(name, value, EnvironmentVariableTarget.Process);
        }
    }
}
