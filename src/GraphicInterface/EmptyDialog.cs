using ObveRio.Creator.InputConfiguration;

namespace ObveRio.LinkedMask.GraphicInterface
{
/// <summary>
/// A dialog with no content whose input handler ignores every input.
/// </summary>
public class EmptyDialog : JoystickBaseDialog
{
    protected override void InputUpdateHandler(InputData data)
    {

    }
}
}
