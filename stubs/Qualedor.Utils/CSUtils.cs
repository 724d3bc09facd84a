// Stand-in for the maker's utility library Qualedor.Utils (not served anywhere):
// only the members that Qualedor.Blazor calls, each doing its real work.
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Qualedor.Utils;

public static class CSUtils
{
    /// <summary>Equality that treats two nulls as equal and a null against a value as different.</summary>
    public static bool NullableEquals(this object a, object b)
    {
        if (a is null) return b is null;
        return b is not null && a.Equals(b);
    }

    /// <summary>Copies the readable properties of source into the writable properties of target that have the same name and a compatible type.</summary>
    public static void CopyPropertiesTo(object source, object target, bool copyNullValues)
    {
        if (source is null || target is null) return;

        foreach (var sourceProperty in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            var targetProperty = target.GetType().GetProperty(sourceProperty.Name, BindingFlags.Public | BindingFlags.Instance);
            if (!sourceProperty.CanRead || sourceProperty.GetIndexParameters().Length > 0 || targetProperty is not { CanWrite: true }
                || !targetProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                continue;

            var value = sourceProperty.GetValue(source);
            if (value is not null || copyNullValues)
                targetProperty.SetValue(target, value);
        }
    }

    /// <summary>The [Display] or [DisplayName] name of a property of an object or a type, else the property's name.</summary>
    public static string GetDisplayName(object objectOrType, string propertyName)
    {
        var type = objectOrType as Type ?? objectOrType?.GetType();
        var property = type?.GetProperty(propertyName);
        if (property is null) return propertyName;

        return property.GetCustomAttribute<DisplayAttribute>()?.GetName()
               ?? property.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName
               ?? property.Name;
    }
}

public static class ExceptionExtensions
{
    /// <summary>The messages of the exception and of all its inner exceptions, joined by the separator.</summary>
    public static string GetFullMessage(this Exception exception, string separator)
    {
        var messages = new List<string>();
        for (var current = exception; current is not null; current = current.InnerException)
            messages.Add(current.Message);
        return string.Join(separator, messages);
    }
}
