/*
 * Five tab kinds and three void event delegates; the sign-in one takes no TabType.
 */
namespace ValtaVan.UILibrary.Services
{
    public enum TabType
    {
        Home,
        Search,
        Log,
        Groceries,
        Profile
    }

    public delegate void PageStackEvent(TabType tabType);

    public delegate void TabChangedNotification(TabType tabType);

    public delegate void SignInStackEvent();
}
