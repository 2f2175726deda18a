/// <summary>
/// Base class for pages hosted in a paged scroll window, exposing the owning window as
/// parentWindow.
/// </summary>
public abstract class PagedScrollPage : UIForm
{
    public PagedScrollWindow parentWindow { get; set; }
}
