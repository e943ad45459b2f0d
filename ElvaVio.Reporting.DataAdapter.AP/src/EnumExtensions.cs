/*
 * Converts values between the EntityType and ElementType enums in both directions through two
 * extension methods. Each of ten named members maps to the member of the same name in the other
 * enum, so a round trip returns the starting value. Any other value, such as an integer cast to
 * the enum, throws ArgumentException.
 */
using System;
using ElvaVio.Planning.Client;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The explicit cases pair members by name, so the two enums' underlying numbers do not
        /// have to match.
        /// </summary>
        public static ElementType GetElementType(this EntityType type)
        {
            switch (type)
            {
                case EntityType.None:
                    return ElementType.None;

                case EntityType.Account:
                    return ElementType.Account;

                case EntityType.AccountAttribute:
                    return ElementType.AccountAttribute;

                case EntityType.Currency:
                    return ElementType.Currency;

                case EntityType.Dimension:
                    return ElementType.Dimension;

                case EntityType.DimensionAttribute:
                    return ElementType.DimensionAttribute;

                case EntityType.Level:
                    return ElementType.Level;

                case EntityType.LevelAttribute:
                    return ElementType.LevelAttribute;

                case EntityType.Time:
                    return ElementType.Time;

                case EntityType.Version:
                    return ElementType.Version;

                // Reached for any value not listed above; the exception carries only a message and
                // no parameter name.
                default:
                    throw new ArgumentException("Entity Type does not translate to a valid Element Type");
            }
        }

        /// <summary>
        /// Inverse of GetElementType over the same ten members. For example, ElementType.Level
        /// gives EntityType.Level, and GetElementType on that result gives ElementType.Level again.
        /// </summary>
        public static EntityType ToEntityType(this ElementType elementType)
        {
            switch (elementType)
            {
                case ElementType.None:
                    return EntityType.None;
                case ElementType.Account:
                    return EntityType.Account;
                case ElementType.AccountAttribute:
                    return EntityType.AccountAttribute;
                case ElementType.Currency:
                    return EntityType.Currency;
                case ElementType.Dimension:
                    return EntityType.Dimension;
                case ElementType.DimensionAttribute:
                    return EntityType.DimensionAttribute;
                case ElementType.Level:
                    return EntityType.Level;
                case ElementType.LevelAttribute:
                    return EntityType.LevelAttribute;
                case ElementType.Time:
                    return EntityType.Time;
                case ElementType.Version:
                    return EntityType.Version;
            }
            // Reached only when no case matched, because every case returns. Unlike
            // GetElementType, this exception names the offending parameter.
            throw new ArgumentException("Unexpected ElementType value.", "elementType");
        }

    }
}
