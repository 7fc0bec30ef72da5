using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Telvevan.Core.Helper
{
    /// <summary>Display texts of enum values.</summary>
    public class EnumHelper
    {
        /// <summary>The value's [Description] (localized ones included), else its [Display] name, else its name;
        /// empty for null.</summary>
        public string GetEnumDescription(Enum value)
        {
            if (value == null) return string.Empty;
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description
                ?? field?.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? value.ToString();
        }
    }
}
