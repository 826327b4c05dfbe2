using System;

namespace CloudClient.Plugins
{
    /// <summary>
    /// The provider name under which the plug-in loader lists a provider class (read through ToString).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginNameAttribute : Attribute
    {
        private readonly string name;

        public PluginNameAttribute(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// The description that the plug-in loader shows for a provider class (read through ToString).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginDescriptionAttribute : Attribute
    {
        private readonly string description;

        public PluginDescriptionAttribute(string description)
        {
            this.description = description;
        }

        public override string ToString()
        {
            return description;
        }
    }
}
