// Stand-in for Sitecore.Kernel (host): the site root, the <sitecore> configuration merged from App_Config, Factory and Settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Sitecore.Data;
using Sitecore.Diagnostics;

namespace Sitecore.Configuration
{
    /// <summary>
    /// Bootstrap: SiteRoot is the folder holding App_Config and App_Data (default: the app domain's base directory);
    /// setting it or calling Reset() drops the loaded configuration, databases and Context values.
    /// GetConfiguration() gives one XmlDocument whose root is &lt;sitecore&gt;, merged from App_Config/Sitecore.config
    /// and then every other *.config under App_Config (recursively, path order). Each file's root is &lt;configuration&gt;
    /// holding &lt;sitecore&gt; (or is &lt;sitecore&gt;); a &lt;connectionStrings&gt; root or child goes to sitecore/connectionStrings.
    /// Merge: an include element matches an existing one with the same element name and the same "name" attribute, else
    /// the same "id" attribute; one with neither matches by element name only if it has child elements; otherwise it
    /// is appended. A match takes the include's attributes (and text) and merges its children. The same document is
    /// returned until a file under App_Config is added, removed or written.
    /// </summary>
    public static class ConfigReader
    {
        private static readonly object Sync = new object();
        private static string siteRoot;
        private static XmlDocument configuration;
        private static string signature;

        public static string SiteRoot
        {
            get => siteRoot ?? AppDomain.CurrentDomain.BaseDirectory;
            set { siteRoot = value; Reset(); }
        }

        /// <summary>Raised by Reset() so other stand-ins can drop state built from the configuration or items.</summary>
        public static event Action StateReset;

        public static void Reset()
        {
            lock (Sync) { configuration = null; signature = null; }
            Database.ResetAll();
            Context.Reset();
            StateReset?.Invoke();
        }

        public static XmlDocument GetConfiguration()
        {
            lock (Sync)
            {
                List<string> files = ConfigFiles();
                string current = string.Join("|", files.Select(f => { var i = new FileInfo(f); return f + "@" + i.LastWriteTimeUtc.Ticks + "@" + i.Length; }));
                if (configuration == null || current != signature)
                {
                    configuration = Build(files);
                    signature = current;
                }
                return configuration;
            }
        }

        private static List<string> ConfigFiles()
        {
            string dir = Path.Combine(SiteRoot, "App_Config");
            if (!Directory.Exists(dir)) return new List<string>();
            string main = Path.Combine(dir, "Sitecore.config");
            var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Where(f => f.EndsWith(".config", StringComparison.OrdinalIgnoreCase) && !string.Equals(f, main, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();
            if (File.Exists(main)) files.Insert(0, main);
            return files;
        }

        private static XmlDocument Build(IEnumerable<string> files)
        {
            var doc = new XmlDocument();
            XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("sitecore"));
            foreach (string file in files)
            {
                try
                {
                    var include = new XmlDocument();
                    include.Load(file);
                    XmlElement top = include.DocumentElement;
                    var parts = top.Name == "configuration" ? top.ChildNodes.OfType<XmlElement>().ToList() : new List<XmlElement> { top };
                    foreach (XmlElement part in parts)
                    {
                        if (part.Name == "sitecore") Merge(root, part);
                        else if (part.Name == "connectionStrings")
                            Merge((XmlElement)(root.SelectSingleNode("connectionStrings") ?? root.AppendChild(doc.CreateElement("connectionStrings"))), part);
                    }
                }
                catch (Exception ex) { Log.Error("Could not read the config file " + file, ex, typeof(ConfigReader)); }
            }
            return doc;
        }

        private static void Merge(XmlElement target, XmlElement include)
        {
            foreach (XmlAttribute a in include.Attributes)
                if (string.IsNullOrEmpty(a.NamespaceURI)) target.SetAttribute(a.Name, a.Value);
            var children = include.ChildNodes.OfType<XmlElement>().ToList();
            if (children.Count == 0 && include.InnerText.Trim().Length > 0) target.InnerText = include.InnerText;
            foreach (XmlElement child in children)
            {
                XmlElement match = FindMatch(target, child);
                if (match == null) target.AppendChild(target.OwnerDocument.ImportNode(child, true));
                else Merge(match, child);
            }
        }

        private static XmlElement FindMatch(XmlElement target, XmlElement child)
        {
            var same = target.ChildNodes.OfType<XmlElement>().Where(e => e.Name == child.Name);
            if (child.HasAttribute("name")) return same.FirstOrDefault(e => e.GetAttribute("name") == child.GetAttribute("name"));
            if (child.HasAttribute("id")) return same.FirstOrDefault(e => e.GetAttribute("id") == child.GetAttribute("id"));
            if (!child.ChildNodes.OfType<XmlElement>().Any()) return null;
            return same.FirstOrDefault(e => !e.HasAttribute("name") && !e.HasAttribute("id"));
        }
    }

    public static class Factory
    {
        /// <summary>XPath relative to &lt;sitecore&gt; (e.g. "milabex/account"); "sitecore/..." or "/..." from the document.</summary>
        public static XmlNode GetConfigNode(string xpath)
        {
            XmlDocument doc = ConfigReader.GetConfiguration();
            return FromDocument(xpath) ? doc.SelectSingleNode(xpath) : doc.DocumentElement.SelectSingleNode(xpath);
        }

        public static XmlNodeList GetConfigNodes(string xpath)
        {
            XmlDocument doc = ConfigReader.GetConfiguration();
            return FromDocument(xpath) ? doc.SelectNodes(xpath) : doc.DocumentElement.SelectNodes(xpath);
        }

        private static bool FromDocument(string xpath) => xpath.StartsWith("/") || xpath.StartsWith("sitecore/");

        /// <summary>
        /// Creates the object a config node describes: "ref" (a config XPath) points at the node to use; "type" is
        /// "Namespace.Type, Assembly"; &lt;param&gt; children (in order) are constructor arguments; every other child
        /// element sets the same-named property, or with hint="list:Method" calls Method once per child element
        /// (hint="raw:Method" passes the element itself). A child with a type or ref attribute is created the same
        /// way, else its text is converted to the target type.
        /// </summary>
        public static object CreateObject(XmlNode node, bool assert)
        {
            Assert.ArgumentNotNull(node, nameof(node));
            string reference = node.Attributes?["ref"]?.Value;
            if (!string.IsNullOrEmpty(reference))
            {
                XmlNode target = GetConfigNode(reference);
                if (target != null) return CreateObject(target, assert);
                if (assert) throw new InvalidOperationException("Could not find the config node " + reference);
                return null;
            }
            string typeName = node.Attributes?["type"]?.Value;
            Type type = TypeUtil.Resolve(typeName);
            if (type == null)
            {
                if (assert) throw new InvalidOperationException("Could not find the type '" + typeName + "' named in config.");
                return null;
            }
            var elements = node.ChildNodes.OfType<XmlElement>().ToList();
            object[] args = elements.Where(e => e.Name == "param").Select(ValueOf).ToArray();
            object obj = Construct(type, args);
            foreach (XmlElement e in elements.Where(e => e.Name != "param")) Assign(obj, e);
            return obj;
        }

        private static object ValueOf(XmlElement e) =>
            e.HasAttribute("type") || e.HasAttribute("ref") ? CreateObject(e, true) : e.InnerText.Trim();

        private static object Construct(Type type, object[] args)
        {
            foreach (ConstructorInfo ctor in type.GetConstructors().Where(c => c.GetParameters().Length == args.Length))
            {
                var ps = ctor.GetParameters();
                var converted = new object[args.Length];
                bool ok = true;
                for (int i = 0; i < args.Length && ok; i++) ok = TypeUtil.TryConvert(args[i], ps[i].ParameterType, out converted[i]);
                if (ok) return ctor.Invoke(converted);
            }
            throw new InvalidOperationException("No constructor of " + type.FullName + " takes the " + args.Length + " configured parameters.");
        }

        private static void Assign(object obj, XmlElement e)
        {
            string hint = e.GetAttribute("hint");
            if (hint.StartsWith("list:") || hint.StartsWith("raw:"))
            {
                string name = hint.Substring(hint.IndexOf(':') + 1);
                MethodInfo method = obj.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 1)
                    ?? throw new InvalidOperationException("No method " + name + " on " + obj.GetType().FullName);
                Type parameterType = method.GetParameters()[0].ParameterType;
                var values = hint.StartsWith("raw:") ? new object[] { e } : e.ChildNodes.OfType<XmlElement>().Select(ValueOf).ToArray();
                foreach (object value in values)
                {
                    if (!TypeUtil.TryConvert(value, parameterType, out object converted))
                        throw new InvalidOperationException("Cannot pass " + value + " to " + obj.GetType().FullName + "." + name);
                    method.Invoke(obj, new[] { converted });
                }
                return;
            }
            PropertyInfo property = obj.GetType().GetProperty(e.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null || !property.CanWrite) return;
            if (!TypeUtil.TryConvert(ValueOf(e), property.PropertyType, out object propertyValue))
                throw new InvalidOperationException("Cannot set " + obj.GetType().FullName + "." + property.Name + " from config.");
            property.SetValue(obj, propertyValue);
        }
    }

    public static class Settings
    {
        /// <summary>The value attribute of settings/setting[@name] (name compared case-insensitively), else the default.</summary>
        public static string GetSetting(string name, string defaultValue)
        {
            foreach (XmlElement setting in Factory.GetConfigNodes("settings/setting").OfType<XmlElement>())
                if (string.Equals(setting.GetAttribute("name"), name, StringComparison.OrdinalIgnoreCase) && setting.HasAttribute("value"))
                    return setting.GetAttribute("value");
            return defaultValue;
        }

        public static string GetSetting(string name) => GetSetting(name, "");

        /// <summary>connectionStrings/add[@name]/@connectionString of the merged configuration, or null.</summary>
        public static string GetConnectionString(string name) =>
            Factory.GetConfigNodes("connectionStrings/add").OfType<XmlElement>()
                .FirstOrDefault(e => string.Equals(e.GetAttribute("name"), name, StringComparison.OrdinalIgnoreCase))?.GetAttribute("connectionString");
    }

    internal static class TypeUtil
    {
        /// <summary>"Namespace.Type, Assembly" (generic definitions as "Type`1, Assembly"); also looks in loaded assemblies.</summary>
        internal static Type Resolve(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName)) return null;
            Type type = Type.GetType(typeName.Trim(), false);
            if (type != null) return type;
            int comma = typeName.IndexOf(',');
            string name = (comma < 0 ? typeName : typeName.Substring(0, comma)).Trim();
            string assembly = comma < 0 ? null : typeName.Substring(comma + 1).Split(',')[0].Trim();
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => assembly == null || a.GetName().Name == assembly)
                .Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null);
        }

        internal static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null) return !type.IsValueType || target != type;
            if (type.IsInstanceOfType(value)) { result = value; return true; }
            if (!(value is string text)) return false;
            try
            {
                if (target.IsEnum) result = Enum.Parse(target, text.Trim(), true);
                else if (target == typeof(TimeSpan)) result = TimeSpan.Parse(text.Trim(), CultureInfo.InvariantCulture);
                else if (target == typeof(ID)) result = new ID(text);
                else if (typeof(IConvertible).IsAssignableFrom(target)) result = System.Convert.ChangeType(text.Trim(), target, CultureInfo.InvariantCulture);
                else return false;
                return true;
            }
            catch (FormatException) { return false; }
        }
    }
}
