/*
 * Contract for reading and saving index configurations, which the shown handler keeps as Sitecore
 * index items plus provider and account config files; the dictionary getters re-read every
 * configuration and keep the first on duplicate keys.
 */
using System.Collections.Generic;

namespace MilaBex.Foundation.Core.Configuration
{
    public interface IMilaBexConfigurationHandler
    {
        MilaBexConfigurations GetMilaBexConfigurations();

        MilaBexConfiguration GetMilaBexConfigurationFromSearchPageItem();
        MilaBexConfiguration GetMilaBexConfigurationFromIndexCoreName(string indexCoreName);

        Dictionary<string, MilaBexConfiguration> GetMilaBexConfigurationsDictionary();
        Dictionary<string, MilaBexConfiguration> GetMilaBexConfigurationsDictionaryLowercased();
        Dictionary<string, MilaBexConfiguration> GetMilaBexConfigurationsDictionaryByUrl();

        void SetMilaBexConfigurations(List<MilaBexConfiguration> models);
        void SetSearchStudioCredentials(string username, string password);

        /// <summary>
        /// The shown handler renames a ".disabled" path by dropping that suffix, and does nothing
        /// if the suffix or file is absent.
        /// </summary>
        void EnableConfigurationFile(string fileName);
        bool IsConfigurationFileEnabled(string filePath);
        bool IsPackageActivated();
    }
}
