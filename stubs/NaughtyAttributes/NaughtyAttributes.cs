// Stand-in for NaughtyAttributes: the inspector attributes the project's scripts carry (no inspector here).
using System;

namespace NaughtyAttributes
{
    /// <summary>
    /// Only Gray is named here, while NaughtyAttributes' EColor also names colours such as Red,
    /// Green and Blue.
    /// </summary>
    public enum EColor { Gray }

    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReorderableListAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class ShowIfAttribute : Attribute
    {
        public string Condition { get; }
        public ShowIfAttribute(string condition) { Condition = condition; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class OnValueChangedAttribute : Attribute
    {
        public string CallbackName { get; }
        public OnValueChangedAttribute(string callbackName) { CallbackName = callbackName; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class MinValueAttribute : Attribute
    {
        public float MinValue { get; }
        public MinValueAttribute(float minValue) { MinValue = minValue; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class MinMaxSliderAttribute : Attribute
    {
        public float MinValue { get; }
        public float MaxValue { get; }
        public MinMaxSliderAttribute(float minValue, float maxValue) { MinValue = minValue; MaxValue = maxValue; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HorizontalLineAttribute : Attribute
    {
        public float Height { get; }
        public EColor Color { get; }
        /// <summary>
        /// Both arguments are required here, unlike NaughtyAttributes, where height and colour have
        /// defaults.
        /// </summary>
        public HorizontalLineAttribute(float height, EColor color) { Height = height; Color = color; }
    }
}
