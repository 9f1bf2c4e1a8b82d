namespace obvorio
{
    /// <summary>
    /// Closes the phone's browser that the app opened, bringing the app back in front of it.
    /// </summary>
    public interface ICloseBrowser
    {
        void Close(bool clearTop, bool singleTop);
    }
}
