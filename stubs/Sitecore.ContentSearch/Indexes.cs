// Stand-in for Sitecore.ContentSearch (host): the indexes created from config, the object locator and settings contracts.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Sitecore.ContentSearch.Abstractions;
using Sitecore.Configuration;
using Sitecore.DependencyInjection;
using Sitecore.Diagnostics;

namespace Sitecore.ContentSearch
{
    public static partial class ContentSearchManager
    {
        private static readonly object Sync = new object();
        private static bool fromConfig;
        private static XmlDocument loadedFrom;

        public static IObjectLocator Locator { get; } = new ObjectLocator();

        /// <summary>
        /// Creates the indexes of contentSearch/configuration/indexes/index (Factory.CreateObject: the params in order,
        /// configuration, locations hint="list:AddCrawler"), registers them and calls Initialize() on each. From then on
        /// the indexes are created again whenever the configuration changes. A failing index is logged; one whose
        /// Initialize() fails stays registered and connects on first use.
        /// </summary>
        public static void Initialize()
        {
            lock (Sync)
            {
                fromConfig = true;
                loadedFrom = null;
            }
            EnsureIndexes();
        }

        public static ISearchIndex GetIndex(string name) =>
            Indexes.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException("No index named '" + name + "' is configured.", nameof(name));

        static partial void EnsureIndexes()
        {
            lock (Sync)
            {
                XmlDocument configuration = fromConfig ? ConfigReader.GetConfiguration() : null;
                if (configuration == null || ReferenceEquals(configuration, loadedFrom)) return;
                loadedFrom = configuration;
                var created = new List<ISearchIndex>();
                foreach (XmlElement node in configuration.SelectNodes("sitecore/contentSearch/configuration/indexes/index").OfType<XmlElement>())
                {
                    try
                    {
                        var index = (ISearchIndex)Factory.CreateObject(node, true);
                        created.Add(index);
                        index.Initialize();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Could not set up the index '" + node.GetAttribute("id") + "'.", ex, typeof(ContentSearchManager));
                    }
                }
                SetIndexes(created);
            }
        }
    }
}

namespace Sitecore.ContentSearch.Abstractions
{
    public interface IObjectLocator
    {
        T GetInstance<T>();
        T GetInstance<T>(string key);
        void RegisterCallback(Action<string, object> callback);
        void UnRegisterCallback(Action<string, object> callback);
    }

    public interface ISettings
    {
        string GetConnectionString(string name);
    }

    /// <summary>Services from ServiceLocator; otherwise one instance per concrete type (the key names no other instance here).</summary>
    internal class ObjectLocator : IObjectLocator
    {
        private readonly ConcurrentDictionary<Type, object> instances = new ConcurrentDictionary<Type, object>();
        private readonly List<Action<string, object>> callbacks = new List<Action<string, object>>();

        public T GetInstance<T>() => GetInstance<T>(null);

        public T GetInstance<T>(string key) =>
            (T)(ServiceLocator.ServiceProvider?.GetService(typeof(T)) ?? instances.GetOrAdd(typeof(T), Activator.CreateInstance));

        public void RegisterCallback(Action<string, object> callback) { lock (callbacks) callbacks.Add(callback); }

        public void UnRegisterCallback(Action<string, object> callback) { lock (callbacks) callbacks.Remove(callback); }
    }
}
