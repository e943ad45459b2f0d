/*
 * Holds the attribute names and fixed attribute values that the control classes write into ribbon
 * custom UI XML. Constants ending in Id are attribute names, such as label or getLabel. Constants
 * ending in DelegateValue are callback method names. A control writes one of these as the value of
 * a get or on attribute when it has the matching delegate or image set, and the ribbon host then
 * resolves that name as a callback.
 */
namespace ElvaVio.Common.Office.CustomUi
{
    internal static class CustomUIConstants
    {
        /// <summary>
        /// GeneratedOfficeControl writes the control Id under exactly one of id or idMso, the
        /// latter naming a built-in control.
        /// </summary>
        public const string IdAttributeId = "id";
        public const string IdMsoAttributeId = "idMso";
        public const string ImageMsoId = "imageMso";

        public const string LabelId = "label";
        public const string GetLabelId = "getLabel";

        public const string GetImageId = "getImage";

        public const string ScreentipId = "screentip";
        public const string GetScreentipId = "getScreentip";
        public const string SupertipId = "supertip";
        public const string GetSupertipId = "getSupertip";

        public const string InsertAfterMsoId = "insertAfterMso";
        public const string InsertBeforeMsoId = "insertBeforeMso";

        public const string TagId = "tag";
        public const string SizeId = "size";
        public const string KeytipId = "keytip";

        public const string GetEnabledId = "getEnabled";
        public const string GetVisibleId = "getVisible";

        public const string OnActionId = "onAction";

        public const string ItemSizeId = "itemSize";

        /// <summary>
        /// Written with GetPressedDelegateValue by PressableControl whenever its IsPressed delegate
        /// is set.
        /// </summary>
        public const string GetPressedId = "getPressed";

        public const string ShowLabelId = "showLabel";

        public const string OnActionDelegateValue = "PerformAction";
        public const string PerformCommandDelegateValue = "PerformCommand";
        /// <summary>
        /// PressableControl writes this as its onAction value whenever its OnAction delegate is
        /// set.
        /// </summary>
        public const string PerformPressActionDelegateValue = "PerformPressAction";
        public const string GetPressedDelegateValue = "GetPressed";
        public const string GetEnabledDelegateValue = "GetEnabled";
        public const string GetVisibleDelegateValue = "GetVisible";
        public const string GetLabelDelegateValue = "GetLabel";
        public const string GetScreentipDelegateValue = "GetScreenTip";
        public const string GetSupertipDelegateValue = "GetSuperTip";
        public const string GetImageDelegateValue = "GetImage";

        public const string TrueValue = "true";
    }
}
