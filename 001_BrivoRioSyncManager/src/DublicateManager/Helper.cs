namespace BrivoRio.SyncManager.DublicateManager
{
    using System.Globalization;

    internal static class Helper
    {
        /// <summary>
        /// The list separator of the current culture, which also separates an item's categories.
        /// </summary>
        public static string GetListSep()
        {
            return CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        }
    }
}
