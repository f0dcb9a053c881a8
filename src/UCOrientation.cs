/// <summary>
/// Portrait or landscape orientation; ClickInitSdk puts LANDSCAPE into its game parameters.
/// </summary>
public enum UCOrientation
{
    PORTRAIT,
    LANDSCAPE
}
