using UnityEngine.UI;

/// <summary>
/// Sets a control's value without firing its change event, so code can show a value without
/// running the listeners meant for user edits.
/// </summary>
public static class UIControlExtensions
{
    public static void SetValue(this InputField _inputField, string _value)
    {
        _inputField.SetTextWithoutNotify(_value);
    }

    public static void SetValue(this Toggle _toggle, bool _value)
    {
        _toggle.SetIsOnWithoutNotify(_value);
    }

    public static void SetValue(this Slider _slider, float _value)
    {
        _slider.SetValueWithoutNotify(_value);
    }
}
