/*
 * Numbered kinds of editor control that a property can be tied to.
 */
namespace TELLERA.Repository.Attributes
{
    public enum PropertyType
    {
        TextBox = 0,
        CheckBox = 1,
        ComboBox = 2,
        LookUpEdit = 3,
        RadioBox = 4,
        ButtonEdit = 5,
        SpinEdit = 6,
    }
}
