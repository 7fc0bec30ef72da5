using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Telvevan.Core.Helper
{
    /// <summary>Display texts of enum values.</summary>
    public class EnumHelper
    {
        /// <summary>The enum value's [Description] (localized ones included), else its [Display] name, else its
        /// name; empty for null.</summary>
        public string GetEnumDescription(object value)
        {
            if (value == null) return string.Empty;
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description
                ?? field?.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? value.ToString();
        }
    }

    public static class CollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items) => new ObservableCollection<T>(items);
    }
}
