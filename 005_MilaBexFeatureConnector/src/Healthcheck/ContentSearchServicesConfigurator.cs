/*
 * Registers Solr health checks and several Solr schema services into the Sitecore service
 * collection. Most implementation types are found by assembly-qualified name with Type.GetType.
 * The health checks are added through reflection: an instance of the non-public
 * HealthChecksBuilder is built around the collection, and a non-public AddSolrServer overload is
 * invoked once per distinct core name. Core names come from the "core" parameter of each
 * configured index whose type does not mention this connector's namespace, with $(…) placeholders
 * expanded from ancestor attributes.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Sitecore.Abstractions;
using Sitecore.Configuration;
using Sitecore.ContentSearch;
using Sitecore.ContentSearch.Linq.Solr.Parsing;
using Sitecore.ContentSearch.SolrProvider;
using Sitecore.ContentSearch.SolrProvider.Schema;
using Sitecore.Diagnostics;
using Sitecore.DependencyInjection;
using Sitecore.HealthCheck.DependencyInjection;
using System;
using System.Reflection;
using System.Xml;
using System.Collections.Generic;
using System.Linq;

namespace MilaBex.Feature.Connector.Healthcheck
{
  public class ContentSearchServicesConfigurator : IServicesConfigurator
  {
    /// <summary>
    /// Selects each index's param element whose desc is "core", skipping indexes whose type
    /// attribute contains "MilaBex.Feature.Connector".
    /// </summary>
    private static string _coreXpath = "sitecore/contentSearch/configuration/indexes/index[not(contains(@type, 'MilaBex.Feature.Connector'))]/param[@desc='core']";

    public void Configure(IServiceCollection serviceCollection)
    {
      AddContentSearchHealthChecks(serviceCollection);
      Type baseSchemaPopulator =
        Type.GetType("Sitecore.ContentSearch.Maintenance.Schema.BaseIndexSchemaPopulate, Sitecore.ContentSearch");
      Type managedSchemaPopulator =
        Type.GetType("Sitecore.ContentSearch.SolrProvider.Schema.PipelineBasedIndexSchemaPopulate, Sitecore.ContentSearch.SolrProvider");

      // Registers the base schema populate type as a singleton service implemented by the
      // pipeline-based populator.
      serviceCollection.AddSingleton(baseSchemaPopulator, managedSchemaPopulator);

      var schemaXmlTransformator = Type.GetType("Sitecore.ContentSearch.SolrProvider.Pipelines.PopulateSolrSchema.SolrSchemaXmlTransformator, Sitecore.ContentSearch.SolrProvider");

      serviceCollection.AddSingleton(schemaXmlTransformator);

      var tokenizableSolrFieldTypeResolver = Type.GetType("Sitecore.ContentSearch.Linq.Solr.Parsing.DefaultTokenizableSolrFieldTypeResolver, Sitecore.ContentSearch.Linq.Solr");
      serviceCollection.AddSingleton(typeof(ITokenizableSolrFieldTypeResolver), tokenizableSolrFieldTypeResolver);

      Type solrVersionResolverInterface = Type.GetType("Sitecore.ContentSearch.SolrProvider.Summary.ISolrVersionResolver, Sitecore.ContentSearch.SolrProvider");
      Type solrVersionResolver = Type.GetType("Sitecore.ContentSearch.SolrProvider.Summary.SolrVersionResolver, Sitecore.ContentSearch.SolrProvider");

      serviceCollection.AddSingleton(solrVersionResolverInterface, solrVersionResolver);

      Type schemaPopulateHelperFactory = Type.GetType("Sitecore.ContentSearch.SolrProvider.Schema.DefaultNamedSchemaPopulateHelperFactory, Sitecore.ContentSearch.SolrProvider");
      // The factory is registered three times, as itself and as two interfaces; each registration
      // with an implementation type is its own descriptor, so the container builds a separate
      // singleton per service type.
      serviceCollection.AddSingleton(schemaPopulateHelperFactory);
      serviceCollection.AddSingleton(typeof(INamedSchemaPopulateHelperFactory), schemaPopulateHelperFactory);
      serviceCollection.AddSingleton(typeof(ISolrVersionToSchemaNameTranslator), schemaPopulateHelperFactory);
    }

    private static void AddContentSearchHealthChecks(IServiceCollection serviceCollection)
    {
      var coreAssembly = typeof(Sitecore.Data.ItemData).Assembly;
      Type healthChecksBuilderType = coreAssembly.GetType("Sitecore.HealthCheck.DependencyInjection.HealthChecksBuilder");
      var ctor = healthChecksBuilderType.GetConstructor(new Type[] { typeof(IServiceCollection) });
      IHealthChecksBuilder healthChecksBuilder = (IHealthChecksBuilder)ctor.Invoke(new object[] { serviceCollection });

      Assembly solrProviderAssembly = typeof(Sitecore.ContentSearch.SolrProvider.ISolrCloudIndex).Assembly;
      Type healthCheckExtensionsType = solrProviderAssembly.GetType("Sitecore.HealthCheck.SolrServer.HealthChecks.DependencyInjection.SolrServerHealthCheckBuilderExtensions");
      // The overload is chosen by its exact seven parameter types; SingleOrDefault yields null
      // when none matches and throws when several do.
      var methodInfo = healthCheckExtensionsType.GetMethods(BindingFlags.Static | BindingFlags.NonPublic)
          .Where(m => m.Name == "AddSolrServer")
          .Where(m =>
          {
            var parameters = m.GetParameters();
            return parameters.Length == 7 &&
                   parameters[0].ParameterType == typeof(IHealthChecksBuilder) &&
                   parameters[1].ParameterType == typeof(Func<IServiceProvider, string>) &&
                   parameters[2].ParameterType == typeof(string) &&
                   parameters[3].ParameterType == typeof(string) &&
                   parameters[4].ParameterType == typeof(IEnumerable<KeyValuePair<string, string>>) &&
                   parameters[5].ParameterType == typeof(HealthStatus?) &&
                   parameters[6].ParameterType == typeof(IEnumerable<string>);
          })
          .SingleOrDefault();

      // When the overload is not found, an error is logged and no Solr health check is added.
      if (methodInfo != null)
      {
        foreach (string coreName in GetSolrCoreNames())
        {
          // Each call adds a check on "/{core}/select", passes Unhealthy as the status and the tag
          // "ready", and fills the key-value parameter with null. The connection string is read
          // lazily through the provider from the "solr.search" setting.
          methodInfo.Invoke(null,
              new object[] {
                healthChecksBuilder,
                (Func<IServiceProvider, string>)((IServiceProvider provider) => GetSolrConnectionString(provider)),
                "/" + coreName + "/select",
                coreName,
                null,
                HealthStatus.Unhealthy,
                new string[]
                {
                    "ready"
                }
              });
        }
      }
      else
        Log.Error("Extension method not found using reflection.", typeof(ContentSearchServicesConfigurator));
    }

    private static string GetSolrConnectionString(IServiceProvider provider) => provider.GetRequiredService<BaseSettings>().GetConnectionString("solr.search");

    private static IEnumerable<string> GetSolrCoreNames()
    {
      XmlNodeList nodeList = ConfigReader.GetConfiguration().SelectNodes(_coreXpath);
      if (nodeList != null)
        return nodeList.Cast<XmlNode>().Select(node => ReplaceVariables(node.InnerText, node, null)).Distinct();
      return Enumerable.Empty<string>();
    }

    private static string ReplaceVariables(string value, XmlNode node, string[] parameters)
    {
      Assert.ArgumentNotNull(value, nameof(value));
      Assert.ArgumentNotNull(node, nameof(node));
      // Walks up from the param's parent through element ancestors, stopping early once no "$("
      // remains. Example: "$(id)" under an index element with id="sitecore_web_index" becomes
      // "sitecore_web_index".
      for (node = node.ParentNode; node != null && node.NodeType == XmlNodeType.Element && value.IndexOf("$(", StringComparison.InvariantCulture) >= 0; node = node.ParentNode)
      {
        foreach (XmlAttribute xmlAttribute in node.Attributes)
        {
          value = value.Replace("$(" + xmlAttribute.LocalName + ")", xmlAttribute.Value);
        }
        // Attributes are substituted before $(name), so an attribute called "name" takes
        // precedence over the element's own tag name.
        value = value.Replace("$(name)", node.LocalName);
      }
      // GetSolrCoreNames passes null here, so positional $(0), $(1) placeholders stay as they are.
      if (parameters != null)
      {
        for (int index = 0; index < parameters.Length; ++index)
          value = value.Replace("$(" + index.ToString() + ")", parameters[index]);
      }
      return value;
    }

  }
}
