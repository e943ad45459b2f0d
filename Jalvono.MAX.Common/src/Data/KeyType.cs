/*
 * Shared names and numeric ids for key types. The organization structure key is named "Level", and
 * dimensions begin at FirstDimensionTypeId.
 */
using System;
namespace Jalvono.MAX.Common.Data
{
    public static class KeyType
    {
        public const string AccountKeyTypeName = "Account";
        public const string OrganizationStructureKeyTypeName = "Level";
        public const string VersionKeyTypeName = "Version";
        public const string DimensionKeyTypeName = "Dimension";

        public const ushort AccountKeyTypeId = 50;
        public const ushort LevelKeyTypeId = 65;
        public const ushort VersionKeyTypeId = 66;
        public const ushort FirstDimensionTypeId = 67;
    }
}
