namespace Integrador.Properties
{
    /// <summary>
    /// Resources of the program that its code names.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The tray icon (MainWindow.SetNotifyIcon): the program ships no icon file, so it is the system's application icon.
        /// </summary>
        internal static System.Drawing.Icon IconBackground
        {
            get { return System.Drawing.SystemIcons.Application; }
        }
    }
}
