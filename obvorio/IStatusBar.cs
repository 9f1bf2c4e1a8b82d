namespace obvorio
{
    /// <summary>
    /// The height of the status bar; only an iOS head implements it.
    /// </summary>
    public interface IStatusBar
    {
        int GetHeight();
    }
}
