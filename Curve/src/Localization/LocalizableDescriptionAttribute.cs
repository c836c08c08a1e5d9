using System;
using System.ComponentModel;
using System.Reflection;

namespace CurveData.Localization
{
    /// <summary>
    /// Description text read from the static string property named key of a resources class,
    /// so enum members show localized names. Falls back to the key when there is no such text.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private readonly string key;
        private readonly Type resources;
        private bool localized;

        public LocalizableDescriptionAttribute(string key, Type resources)
            : base(key)
        {
            this.key = key;
            this.resources = resources;
        }

        public override string Description
        {
            get
            {
                if (!localized)
                {
                    localized = true;
                    PropertyInfo p = resources?.GetProperty(key, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    string text = p?.GetValue(null, null) as string;
                    if (!string.IsNullOrEmpty(text))
                        DescriptionValue = text;
                }
                return base.Description;
            }
        }
    }
}
