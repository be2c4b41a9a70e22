/*
 * Turns an engine object path into the names of its nested parts, so that each part can be matched
 * on its own. Splitting happens on both slash kinds and empty pieces are dropped, so "a//b" gives
 * "a" and "b".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Common;
using Enterprise.Common.ExtensionAlgorithms;

namespace Enterprise.Scanning.Antivirus
{
    public static class AntivirusEngineObjectNameHelpers
    {
        #region Methods (1) 

        public static IEnumerable<string> GetSubobjectNames(string objectName)
        {
            // Only leading "winmail.dat" parts are skipped: "winmail.dat/x" yields "x", but
            // "a/winmail.dat/x" keeps all three parts.
            return objectName.Split(new[] {'\\', '/'}, StringSplitOptions.RemoveEmptyEntries)
                             .Where(objectNamePart => !IsMimePrefixFromAvEngine(objectNamePart))
                             .SkipWhile(objectNamePart => objectNamePart.EqualsIgnoreCase(WinmailDatConstant));
        }

        #endregion Methods 

        #region Private Methods (1) 

        private static bool IsMimePrefixFromAvEngine(string objectNamePart)
        {
            return objectNamePart.StartsWith(@"[From ", StringComparison.OrdinalIgnoreCase) &&
                   objectNamePart.Contains(@"][Date ", StringComparison.OrdinalIgnoreCase);
        }
        private const string WinmailDatConstant = "winmail.dat";
        #endregion Private Methods 
    }
}
