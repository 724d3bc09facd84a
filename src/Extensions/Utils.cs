using Qualedor.Blazor.Config;
using Qualedor.Blazor.Extensions.Enums;

namespace Qualedor.Blazor.Extensions
{
    public static class Utils
    {
        /// <summary>
        /// Whether both are delegates with the same method: a lambda re-created on a render counts as unchanged.
        /// </summary>
        public static bool ActionOrFuncEquals(object a, object b)
        {
            // Targets are ignored, so the same lambda from two instances counts as equal. Null or
            // a non-delegate always gives false, even when both are null.
            return a is Delegate first && b is Delegate second && first.Method == second.Method;
        }

        public static object ValueOf(object obj, string property)
        {
            // A null obj or no such public property gives null.
            return obj?.GetType().GetProperty(property)?.GetValue(obj);
        }

        /// <summary>
        /// Sets the property, converting the value to the property's type where it is not of it.
        /// </summary>
        public static void SetValueOf(object obj, string property, object value)
        {
            var propertyInfo = obj?.GetType().GetProperty(property);
            if (propertyInfo == null) return;

            // Converts to the underlying type of a nullable, so "5" sets an int? to 5. A value
            // that cannot be converted throws.
            var type = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;
            if (value != null && !type.IsInstanceOfType(value))
                value = Convert.ChangeType(value, type);

            propertyInfo.SetValue(obj, value);
        }

        public static CellValueType GetCellValueType(Type type)
        {
            // A null type gives TypeCode.Empty and so Other; int? counts as Integer.
            var typeCode = Type.GetTypeCode(type == null ? null : Nullable.GetUnderlyingType(type) ?? type);
            if (typeCode == TypeCode.String) return CellValueType.String;
            if (typeCode == TypeCode.DateTime) return CellValueType.DateTime;
            if (Lists.TypeCodes.Integer.Contains(typeCode)) return CellValueType.Integer;
            if (Lists.TypeCodes.FloatingPoint.Contains(typeCode)) return CellValueType.Decimal;

            return CellValueType.Other;
        }
    }
}
