/*
 * Fixed integer codes for field types, declared as const so they can be case labels in switches.
 * The numbers are not continuous (8 to 11 and 14 to 15 are unused), so each name is tied to its
 * literal value.
 */
namespace CyvaVel.WcfCommon.Constants
{
    /// <summary>
    /// Field type codes (pTypeId) as common.cs switches on them.
    /// </summary>
    public static class EnumPatternType
    {
        public const int SelectType = 1;
        public const int IntType = 2;
        public const int RelationType = 3;
        public const int SimpleFloatType = 4;
        public const int StringType = 5;
        public const int DateTimeType = 6;
        public const int WikiType = 7;
        public const int UserSelectType = 12;
        public const int WorkFlowType = 13;
        public const int IndexType = 16;
        public const int LikeType = 17;
        public const int UserParent = 18;
        public const int UserGroup = 19;
        public const int AutoNumber = 20;
        public const int PublicType = 21;
    }
}
