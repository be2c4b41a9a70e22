/*
 * Supplies the engine with values for its placeholder variable names, on top of a base environment
 * set up with a persistent-queue database file named antivirus_pq.db inside persistentQueueFolder.
 * A name is resolved by trying the format recognizer environment first, then the base class, then
 * a fixed local table built from the constructor's folders.
 */
using System.Collections.Generic;
using Enterprise.Common;
using Enterprise.Common.Aop;
using Enterprise.Common.Ksn;
using Enterprise.Eka.Interfaces;

namespace Enterprise.Scanning.Antivirus
{
    public sealed class AntivirusEnvironment : KsnEnvironment
    {
        #region Fields (2)

        private readonly IEkaEnvironment _formatRecognizerEnvironment;
        private readonly Dictionary<string, string> _environmentVariables;

        #endregion Fields 

        #region Constructors (1)

        public AntivirusEnvironment(
            System.Guid installationIdentifier,
            KsnPathProvider ksnPathProvider,
            string basesFolder,
            string dataFolder,
            string productFolder,
            string tempFolder,
            KsnProductInfo ksnProductInfo,
            string productVersion,
            IEkaEnvironment formatRecognizerEnvironment,
            string persistentQueueFolder)
            : base(ksnPathProvider, ksnProductInfo, productVersion, installationIdentifier,
                    System.IO.Path.Combine(persistentQueueFolder, "antivirus_pq.db"))
        {
            _formatRecognizerEnvironment = formatRecognizerEnvironment;

            // Several keys share a folder: %Report%, %Av_Bases_Data% and %DataRoot%/QB all map to
            // dataFolder, %Bases% and %KLAVA_STORAGE_PATH% map to basesFolder, and
            // %KL_DONT_USE_DRV% is the literal "1". Keys use the default case-sensitive comparer
            // and are matched whole, so "%DataRoot%/QB" is found only by that exact string.
            _environmentVariables = new Dictionary<string, string>
                                    {
                                        {"%Report%", dataFolder},
                                        {"%ProductRoot%", productFolder},
                                        {"%Bases%", basesFolder},
                                        {"%Av_Bases_Data%", dataFolder},
                                        {"%DataRoot%/QB", dataFolder},
                                        {"%Temp%", tempFolder},
                                        {"%KL_DONT_USE_DRV%", "1"},
                                        {"%KLAVA_STORAGE_PATH%", basesFolder}
                                    };
        }

        #endregion Constructors 

        #region IKsnEnvironment Implementation 

        /// <summary>
        /// The first match wins, so a name that the recognizer or the base also knows never reaches
        /// the local table. Each attempt rewrites result, and a full miss returns false with result
        /// set to an empty string rather than the null that TryGetValue leaves.
        /// </summary>
        public override bool ExpandEnvironmentVariable([NotEmpty] string variableName, out string result)
        {
            if (_formatRecognizerEnvironment.ExpandEnvironmentVariable(variableName, out result))
            {
                return true;
            }
            if (base.ExpandEnvironmentVariable(variableName, out result))
            {
                return true;
            }
            if (_environmentVariables.TryGetValue(variableName, out result))
            {
                return true;
            }
            result = string.Empty;
            return false;
        }

        #endregion IKsnEnvironment Implementation
    }
}
