// Stand-in for Sitecore.Kernel (host): pipelines and shell commands, both read from the merged configuration.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml;
using Sitecore.Configuration;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;

namespace Sitecore.Pipelines
{
    public class PipelineArgs : EventArgs
    {
        public bool Aborted { get; private set; }
        public void AbortPipeline() => Aborted = true;
    }

    public static class CorePipeline
    {
        /// <summary>
        /// Runs the processors of pipelines/NAME (or processors/NAME) in order: each processor element's object is created
        /// by Factory.CreateObject for this run, and its "method" (default Process) is called with args; stops once
        /// args.Aborted. An unknown pipeline throws.
        /// </summary>
        public static void Run(string pipelineName, PipelineArgs args)
        {
            Assert.ArgumentNotNullOrEmpty(pipelineName, nameof(pipelineName));
            Assert.ArgumentNotNull(args, nameof(args));
            XmlNode pipeline = Factory.GetConfigNode("pipelines/" + pipelineName) ?? Factory.GetConfigNode("processors/" + pipelineName)
                ?? throw new InvalidOperationException("Could not find the pipeline '" + pipelineName + "' in the configuration.");
            foreach (XmlElement node in pipeline.SelectNodes("processor").OfType<XmlElement>())
            {
                if (args.Aborted) break;
                object processor = Factory.CreateObject(node, true);
                string methodName = node.HasAttribute("method") ? node.GetAttribute("method") : "Process";
                MethodInfo method = processor.GetType().GetMethods().FirstOrDefault(m => m.Name == methodName
                        && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(args))
                    ?? throw new InvalidOperationException("The processor " + processor.GetType().FullName + " has no method " + methodName + " taking " + args.GetType().Name);
                try { method.Invoke(processor, new object[] { args }); }
                catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
            }
        }
    }
}

namespace Sitecore.Shell.Framework.Commands
{
    public class CommandContext
    {
        public CommandContext(params Item[] items) { Items = items ?? new Item[0]; }
        public Item[] Items { get; }
        public NameValueCollection Parameters { get; } = new NameValueCollection();
    }

    public abstract class Command
    {
        public abstract void Execute(CommandContext context);
    }

    public static class CommandManager
    {
        /// <summary>A new instance of the type of commands/command[@name] (name compared case-insensitively), or null.</summary>
        public static Command GetCommand(string name)
        {
            XmlElement node = Factory.GetConfigNodes("commands/command").OfType<XmlElement>()
                .FirstOrDefault(e => string.Equals(e.GetAttribute("name"), name, StringComparison.OrdinalIgnoreCase));
            return node == null ? null : Factory.CreateObject(node, true) as Command;
        }
    }
}
