/// <summary>
/// The chosen mode, kept across scene loads: 1 is Endless, 2 is Classic, 3 is Rush, and any other
/// value plays as Classic.
/// </summary>
public static class ApplicationModel
{
    public static int currentLevel;
}
