// Stand-in for Telerik UI for WPF (Telerik.Windows.Data): enum members as items for combo boxes and lists.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace Telerik.Windows.Data
{
    public class EnumMemberViewModel
    {
        public object Value { get; set; }
        public string Name { get; set; }
        /// <summary>The member's [Display] name, else its [Description], else its name.</summary>
        public string DisplayName { get; set; }

        public override string ToString() => DisplayName;
    }

    public static class EnumDataSource
    {
        /// <summary>One item per value of the enum; of members sharing a value, the first declared.</summary>
        public static IEnumerable<EnumMemberViewModel> FromType<T>()
        {
            return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static).GroupBy(f => f.GetValue(null)).Select(g => g.First()).Select(f => new EnumMemberViewModel
            {
                Value = f.GetValue(null),
                Name = f.Name,
                DisplayName = f.GetCustomAttribute<DisplayAttribute>()?.GetName()
                    ?? f.GetCustomAttribute<DescriptionAttribute>()?.Description ?? f.Name,
            }).ToList();
        }
    }
}
