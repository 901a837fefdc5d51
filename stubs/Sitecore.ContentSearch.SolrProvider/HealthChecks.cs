// Stand-in for Sitecore.ContentSearch.SolrProvider (host): the Solr server health check and its non-public registration extension.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HttpWebAdapters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using SolrNet.Impl;

namespace Sitecore.HealthCheck.SolrServer.HealthChecks.DependencyInjection
{
    public static class SolrServerHealthCheckBuilderExtensions
    {
        /// <summary>Registers a check named <paramref name="name"/> that GETs the Solr address from the connection string plus <paramref name="path"/>.</summary>
        internal static IHealthChecksBuilder AddSolrServer(this IHealthChecksBuilder builder, Func<IServiceProvider, string> connectionStringFactory, string path,
            string name, IEnumerable<KeyValuePair<string, string>> parameters, HealthStatus? failureStatus, IEnumerable<string> tags) =>
            builder.Add(new HealthCheckRegistration(name, provider => new SolrServerHealthCheck(connectionStringFactory(provider), path, parameters), failureStatus, tags));
    }

    /// <summary>Healthy when Solr answers the request; otherwise the registration's failure status with the error.</summary>
    internal class SolrServerHealthCheck : IHealthCheck
    {
        private readonly string connectionString;
        private readonly string path;
        private readonly IEnumerable<KeyValuePair<string, string>> parameters;

        public SolrServerHealthCheck(string connectionString, string path, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            this.connectionString = connectionString;
            this.path = path;
            this.parameters = parameters ?? Enumerable.Empty<KeyValuePair<string, string>>();
        }

        public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
        {
            string url = (connectionString ?? "").Split(';')[0].Trim();
            try
            {
                var connection = new SolrConnection(url);
                string[] credentials = new Uri(url).UserInfo.Split(new[] { ':' }, 2);
                if (credentials[0].Length > 0)
                    connection.HttpWebRequestFactory = new BasicAuthHttpWebRequestFactory(Uri.UnescapeDataString(credentials[0]),
                        credentials.Length > 1 ? Uri.UnescapeDataString(credentials[1]) : "");
                connection.Get(path, parameters);
                return Task.FromResult(HealthCheckResult.Healthy("Solr answered " + path));
            }
            catch (Exception ex)
            {
                return Task.FromResult(new HealthCheckResult(context.Registration.FailureStatus, "Solr did not answer " + path, ex));
            }
        }
    }
}
