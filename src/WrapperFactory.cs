/// <summary>
/// Parameterless factory delegate that returns an IJsonWrapper.
/// </summary>
public delegate IJsonWrapper WrapperFactory ();
