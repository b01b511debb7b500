// Stand-in for NaughtyAttributes (inspector attributes): not NaughtyAttributes' code; only the attributes and enums the game uses, which hold their arguments.
using System;

namespace NaughtyAttributes
{
    public enum EButtonEnableMode { Always, Editor, Playmode }
    public enum EConditionOperator { And, Or }
    public enum EInfoBoxType { Normal, Warning, Error }
    /// <summary>
    /// This enum has only three members, so Gray is 0, Yellow 1 and Blue 2, unlike
    /// NaughtyAttributes' EColor, which lists more colors and gives these ones other values.
    /// </summary>
    public enum EColor { Gray, Yellow, Blue }

    public abstract class ConditionAttribute : Attribute
    {
        public string[] Conditions { get; }
        public EConditionOperator ConditionOperator { get; }
        public object EnumValue { get; }

        protected ConditionAttribute(string condition) { Conditions = new[] { condition }; }
        protected ConditionAttribute(string enumName, object enumValue) { Conditions = new[] { enumName }; EnumValue = enumValue; }
        protected ConditionAttribute(EConditionOperator conditionOperator, params string[] conditions) { ConditionOperator = conditionOperator; Conditions = conditions; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public class ShowIfAttribute : ConditionAttribute
    {
        public ShowIfAttribute(string condition) : base(condition) { }
        public ShowIfAttribute(string enumName, object enumValue) : base(enumName, enumValue) { }
        public ShowIfAttribute(EConditionOperator conditionOperator, params string[] conditions) : base(conditionOperator, conditions) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public class HideIfAttribute : ConditionAttribute
    {
        public HideIfAttribute(string condition) : base(condition) { }
        public HideIfAttribute(string enumName, object enumValue) : base(enumName, enumValue) { }
        public HideIfAttribute(EConditionOperator conditionOperator, params string[] conditions) : base(conditionOperator, conditions) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute
    {
        public string Text { get; }
        public EButtonEnableMode SelectedEnableMode { get; }

        public ButtonAttribute(string text = null, EButtonEnableMode enabledMode = EButtonEnableMode.Always)
        {
            Text = text;
            SelectedEnableMode = enabledMode;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class AllowNestingAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ExpandableAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class ShowNativePropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ShowAssetPreviewAttribute : Attribute
    {
        public int Width { get; }
        public int Height { get; }

        public ShowAssetPreviewAttribute(int width = 64, int height = 64)
        {
            Width = width;
            Height = height;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class MinMaxSliderAttribute : Attribute
    {
        public float MinValue { get; }
        public float MaxValue { get; }

        public MinMaxSliderAttribute(float minValue, float maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class MinValueAttribute : Attribute
    {
        public float MinValue { get; }
        public MinValueAttribute(float minValue) { MinValue = minValue; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class MaxValueAttribute : Attribute
    {
        public float MaxValue { get; }
        public MaxValueAttribute(float maxValue) { MaxValue = maxValue; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
    public class InfoBoxAttribute : Attribute
    {
        public string Text { get; }
        public EInfoBoxType Type { get; }

        public InfoBoxAttribute(string text, EInfoBoxType type = EInfoBoxType.Normal)
        {
            Text = text;
            Type = type;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class LabelAttribute : Attribute
    {
        public string Label { get; }
        public LabelAttribute(string label) { Label = label; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class HorizontalLineAttribute : Attribute
    {
        public float Height { get; }
        public EColor Color { get; }

        public HorizontalLineAttribute(float height = 2f, EColor color = EColor.Gray)
        {
            Height = height;
            Color = color;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class OnValueChangedAttribute : Attribute
    {
        public string CallbackName { get; }
        public OnValueChangedAttribute(string callbackName) { CallbackName = callbackName; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ValidateInputAttribute : Attribute
    {
        public string CallbackName { get; }
        public string Message { get; }

        public ValidateInputAttribute(string callbackName, string message = null)
        {
            CallbackName = callbackName;
            Message = message;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class BoxGroupAttribute : Attribute
    {
        public string Name { get; }
        public BoxGroupAttribute(string name = "") { Name = name; }
    }
}
