/*
 * Lists the two navigation layouts a caller can select: Flyout or Tabs.
 */
namespace zalteno.Services
{
    public enum NavigationStyle
    {
        Flyout,
        Tabs
    }
}
