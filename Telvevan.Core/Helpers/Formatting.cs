using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Telvevan.Core.Enums;

namespace Telvevan.Core.Helpers
{
    public static class PersonNameFormatter
    {
        /// <summary>The two names in the style's order (the order ParseName reads them back in), separated by a space;
        /// a missing name is left out.</summary>
        public static string Format(string firstName, string lastName, PersonNameStyle style)
        {
            bool familyFirst = style == PersonNameStyle.FamilyGiven || style == PersonNameStyle.EasternWesternGivenFamily;
            var first = familyFirst ? lastName : firstName;
            var second = familyFirst ? firstName : lastName;
            return string.Join(" ", new[] { first, second }).Trim();
        }
    }

    public static class ModelValidator
    {
        /// <summary>Checks the property's DataAnnotations attributes against its current value.</summary>
        public static bool TryValidateProperty(object model, string propertyName, out ICollection<ValidationResult> results)
        {
            results = new List<ValidationResult>();
            var value = model.GetType().GetProperty(propertyName).GetValue(model);
            return Validator.TryValidateProperty(value, new ValidationContext(model) { MemberName = propertyName }, results);
        }
    }

    public static class EnumExtensions
    {
        /// <summary>The value's [Description] (a localized one included), else its name.</summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}
