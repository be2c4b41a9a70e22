// Replacement of outside code that can't be had: the product's common library.
using System;
using System.Collections.Generic;

namespace Enterprise.Common.Ksn
{
    public sealed class KsnPathProvider
    {
    }

    public sealed class KsnProductInfo
    {
    }

    public abstract class KsnEnvironment
    {
        private readonly Dictionary<string, string> _variables;

        protected KsnEnvironment(KsnPathProvider ksnPathProvider, KsnProductInfo ksnProductInfo, string productVersion, Guid installationId, string persistentQueuePath)
        {
            _variables = new Dictionary<string, string>
                         {
                             {"%ProductVersion%", productVersion},
                             {"%InstallationId%", installationId.ToString()},
                             {"%PersistentQueuePath%", persistentQueuePath}
                         };
        }

        public virtual bool ExpandEnvironmentVariable(string variableName, out string result)
        {
            return _variables.TryGetValue(variableName, out result);
        }
    }

    public static class TestProductFailuresCreator
    {
        private const string TestFailureVariableName = "ENTERPRISE_TEST_FAILURE";

        public static void CreateFailureOnRequestIfTestModeIsOn()
        {
            var failure = Environment.GetEnvironmentVariable(TestFailureVariableName);
            if (failure != null)
            {
                throw new InvalidOperationException(failure);
            }
        }
    }
}
