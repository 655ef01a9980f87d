namespace Velrero.Client.Helpers
{
    public static class GlobalValues
    {
        /// <summary>
        /// Set while a page has unsaved changes; MainWindow asks before it navigates away.
        /// </summary>
        public static bool isEditing;
    }
}
