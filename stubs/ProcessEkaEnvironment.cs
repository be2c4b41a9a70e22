// Stand-in for the format recognizer's environment: expands %NAME% from the process environment.
using System;

namespace Enterprise.Eka.Interfaces
{
    public sealed class ProcessEkaEnvironment : IEkaEnvironment
    {
        public bool ExpandEnvironmentVariable(string variableName, out string result)
        {
            result = variableName.Length > 2 && variableName.StartsWith("%") && variableName.EndsWith("%")
                ? Environment.GetEnvironmentVariable(variableName.Substring(1, variableName.Length - 2))
                : null;
            return result != null;
        }
    }
}
