/*
 * Fixed TypeCode groups that callers can check a type's code against to tell integer from
 * non-integer numeric types.
 */
using System;

namespace Qualedor.Blazor.Config;

public static class Lists
{
    public static class TypeCodes
    {
        public static readonly TypeCode[] Integer = 
        {
            TypeCode.Byte, TypeCode.SByte, TypeCode.Int16, TypeCode.Int32, TypeCode.Int64, TypeCode.UInt16, TypeCode.UInt32, TypeCode.UInt64
        };
        /// <summary>
        /// Decimal is grouped here with the binary floating types.
        /// </summary>
        public static readonly TypeCode[] FloatingPoint =
        {
            TypeCode.Single, TypeCode.Double, TypeCode.Decimal
        };
    }
}
