/*
 * Checks whether an item path is excluded under given exclusion masks.
 */
using System.Collections.Generic;

namespace Enterprise.Scanning.Antivirus
{
    public interface IAntivirusExclusionChecker
    {
        bool IsItemExcluded(string itemPath, ICollection<string> excludeMasks);
    }
}
