/*
 * Declares the callback and event-handler signatures the library exposes, and imports
 * System.Windows only for RoutedEventArgs in MenuItemCallback.
 */
using System.Windows;

namespace TreehouseLibrary
{
    public delegate void CustomNodeButtonCallback(string nodeName, int buttonId);

    public delegate void ExpanderItemChangedCallback(string nodeName, CustomExpanderItem changedItem);

    public delegate void MenuItemCallback(object sender, RoutedEventArgs e);

    public delegate void NodeTitleChangedCallback(string nodeName, int id, string newValue);

    /// <summary>
    /// Follows the standard sender-plus-arguments event pattern, with TossEventArgs as the payload.
    /// </summary>
    public delegate void TossEventHandler(object sender, TossEventArgs e);
}
