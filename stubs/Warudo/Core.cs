// Stand-in for the host program's core (Warudo.Core.*), which can't be had here: the base of
// plug-ins, assets, nodes and options, the host context, plug-in loading, the attributes the
// plug-in declares, auto-complete lists, localization and small helpers. There is no editor: a
// broadcast data input reaches nobody, and a label or description is only kept as declared.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Warudo.Core.Attributes;
using Warudo.Core.Plugins;
using Warudo.Core.Scenes;
using Warudo.Plugins.Core;

namespace Warudo.Core
{
    /// <summary>
    /// What plug-ins, assets, nodes and template options share: creation, data inputs and their
    /// watchers, and the host context.
    /// </summary>
    public abstract class Entity
    {
        readonly Dictionary<string, List<Action>> watchers = new Dictionary<string, List<Action>>();

        protected Warudo.Core.Context.HostContext Context => Warudo.Core.Context.HostContext.Current;

        protected virtual void OnCreate() { }
        protected virtual void OnDestroy() { }
        internal void Create() => OnCreate();
        internal void Destroy() => OnDestroy();

        /// <summary>
        /// Sets the field or property of that name, private ones too, then runs its watchers. A
        /// name the entity doesn't declare is ignored.
        /// </summary>
        public void SetDataInput(string name, object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, flags);
                var property = type.GetProperty(name, flags);
                if (field == null && property == null)
                    continue;
                field?.SetValue(this, value);
                property?.SetValue(this, value);
                break;
            }
            if (watchers.TryGetValue(name, out var handlers))
                handlers.ToList().ForEach(handler => handler());
        }

        /// <summary>
        /// Runs the handler whenever the data input changes; with now, also once at once.
        /// </summary>
        protected void Watch(string name, Action handler, bool now = false)
        {
            if (!watchers.TryGetValue(name, out var handlers))
                watchers[name] = handlers = new List<Action>();
            handlers.Add(handler);
            if (now)
                handler();
        }

        protected void BroadcastDataInput(string name) { }
    }
}

namespace Warudo.Core.Context
{
    /// <summary>
    /// The running host: its plug-ins and the scene it has open. Making one makes it the current
    /// host, with the core plug-in loaded.
    /// </summary>
    public class HostContext
    {
        public static HostContext Current { get; private set; }
        public PluginManager PluginManager { get; } = new PluginManager();
        public Scene OpenedScene { get; set; }

        public HostContext()
        {
            Current = this;
            PluginManager.LoadPlugin<CorePlugin>();
        }
    }
}

namespace Warudo.Core.Plugins
{
    public abstract class Plugin : Entity
    {
    }

    public class PluginManager
    {
        readonly List<Plugin> plugins = new List<Plugin>();

        /// <summary>
        /// Asset and node types that loaded plug-ins registered, with the plug-in of each.
        /// </summary>
        public Dictionary<Type, Plugin> RegisteredTypes { get; } = new Dictionary<Type, Plugin>();

        public T GetPlugin<T>() where T : Plugin => plugins.OfType<T>().FirstOrDefault();

        public T LoadPlugin<T>() where T : Plugin, new()
        {
            var pluginType = typeof(T).GetCustomAttribute<PluginTypeAttribute>()
                ?? throw new InvalidOperationException($"{typeof(T)} has no PluginType");
            var plugin = new T();
            foreach (var type in (pluginType.AssetTypes ?? Type.EmptyTypes).Concat(pluginType.NodeTypes ?? Type.EmptyTypes))
                RegisteredTypes[type] = plugin;
            plugins.Add(plugin);
            plugin.Create();
            return plugin;
        }

        public void UnloadPlugin(Plugin plugin)
        {
            foreach (var type in RegisteredTypes.Where(pair => pair.Value == plugin).Select(pair => pair.Key).ToList())
                RegisteredTypes.Remove(type);
            plugins.Remove(plugin);
            plugin.Destroy();
        }
    }
}

namespace Warudo.Core.Attributes
{
    // The host shows these in its editor; there is no editor here, so they only mark the members.

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginTypeAttribute : Attribute
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Author { get; set; }
        public string Description { get; set; }
        public Type[] AssetTypes { get; set; }
        public Type[] NodeTypes { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AssetTypeAttribute : Attribute
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Category { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NodeTypeAttribute : AssetTypeAttribute { }

    public class DataInputAttribute : Attribute
    {
        public DataInputAttribute(int order = 0) { }
    }

    public class DataOutputAttribute : Attribute { }

    public class LabelAttribute : Attribute
    {
        public LabelAttribute(string label) { }
    }

    public class DescriptionAttribute : Attribute
    {
        public DescriptionAttribute(string description) { }
    }

    public class AutoCompleteAttribute : Attribute
    {
        public AutoCompleteAttribute(string method) { }
    }

    public class FloatSliderAttribute : Attribute
    {
        public FloatSliderAttribute(float min, float max, float step) { }
    }

    public class MarkdownAttribute : Attribute
    {
        public MarkdownAttribute(int order = 0, bool primary = false, bool hidden = false) { }
    }

    public enum If { Is }
    public enum Is { True, False }

    public class HiddenIfAttribute : Attribute
    {
        public HiddenIfAttribute(string method) { }
        public HiddenIfAttribute(string member, Is value) { }
        public HiddenIfAttribute(string member, If condition, object value) { }
    }
}

namespace Warudo.Core.Data
{
    public class AutoCompleteList
    {
        public List<AutoCompleteCategory> categories;
    }

    public class AutoCompleteCategory
    {
        public string title;
        public List<AutoCompleteEntry> entries;
    }

    public class AutoCompleteEntry
    {
        public string label;
        public string value;
    }
}

namespace Warudo.Core.Localization
{
    public static class LocalizationExtensions
    {
        /// <summary>
        /// There are no translation tables here: the key is its own text.
        /// </summary>
        public static string Localized(this string key) => key;
    }
}

namespace Warudo.Core.Utils
{
    public static class Extensions
    {
        public static void ForEach<T>(this IEnumerable<T> sequence, Action<T> action)
        {
            foreach (var item in sequence)
                action(item);
        }

        public static void CopyFrom<TKey, TValue>(this IDictionary<TKey, TValue> target, IDictionary<TKey, TValue> source)
        {
            target.Clear();
            foreach (var pair in source)
                target[pair.Key] = pair.Value;
        }
    }

    public static class Log
    {
        public static void UserError(string message) => UnityEngine.Debug.LogError(message);
    }
}
