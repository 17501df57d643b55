using System;

namespace RendaTor.Common
{
    public enum ObfuscationType
    {
        EntropyString
    }

    /// <summary>
    /// Marks a setting that is kept obfuscated in the given way.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ObfuscateAttribute : Attribute
    {
        public ObfuscateAttribute(ObfuscationType type)
        {
            Type = type;
        }

        public ObfuscationType Type { get; }
    }

    /// <summary>
    /// Marks a setting that is left out when the settings are written out as a whole.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnorePropertyAttribute : Attribute
    {
    }
}
