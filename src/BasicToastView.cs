/// <summary>
/// Toast with only a title and message. Its Input adds no fields.
/// </summary>
public class BasicToastView : BaseToastView<BasicToastView.Input, bool>
{
    public class Input : BaseToastViewInput
    {
    }
}
