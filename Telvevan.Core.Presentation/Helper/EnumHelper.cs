using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telvevan.Core.Helpers;

namespace Telvevan.Core.Helper
{
    /// <summary>Display texts of enum values.</summary>
    public class EnumHelper
    {
        /// <summary>The enum value's [Description] (localized ones included), else its name; empty for null.</summary>
        public string GetEnumDescription(object value)
        {
            if (value == null) return string.Empty;
            return value is Enum e ? e.GetDescription() : value.ToString();
        }
    }

    public static class CollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items) => new ObservableCollection<T>(items);
    }
}
