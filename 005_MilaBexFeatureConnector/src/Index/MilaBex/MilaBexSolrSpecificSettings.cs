using System;
using SolrNet;
using Sitecore.ContentSearch.Abstractions;
using Sitecore.ContentSearch.SolrProvider.Abstractions;

namespace MilaBex.Feature.Connector.Index.MilaBex
{
    /// <summary>
    /// MilaBex softw rapper for solr specific settings
    /// </summary>
    /// <seealso cref="Sitecore.ContentSearch.SolrProvider.Abstractions.DefaultSolrSpecificSettings" />
    public class MilaBexSolrSpecificSettings : DefaultSolrSpecificSettings
    {
        /// <summary>
        /// The default solr address
        /// </summary>
        string _MilaBexDefaultSolrAddress;
        /// <summary>
        /// The solr address
        /// </summary>
        private SolrAddress _searchStudioSolrAddress;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultSolrSpecificSettings" /> class.
        /// </summary>
        public MilaBexSolrSpecificSettings()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultSolrSpecificSettings" /> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public MilaBexSolrSpecificSettings(ISettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// The solr address.
        /// </summary>
        /// <returns>
        /// The solr address.
        /// </returns>
        public override SolrAddress SolrAddress()
        {
            // The address is built on the first call and then cached. SetDefaultSolrAddress must
            // run before that first call, because a later change does not rebuild the cached
            // value.
            if (_searchStudioSolrAddress == null)
                _searchStudioSolrAddress = new SolrAddress(_MilaBexDefaultSolrAddress);
            return _searchStudioSolrAddress;
        }

        /// <summary>
        /// Sets the default solr address
        /// </summary>
        /// <param name="defaultSolrAddress">The default solr address</param>
        public void SetDefaultSolrAddress(string defaultSolrAddress)
        {
            // Only the raw string is stored here; parsing happens in SolrAddress().
            _MilaBexDefaultSolrAddress = defaultSolrAddress;
        }
    }
}
