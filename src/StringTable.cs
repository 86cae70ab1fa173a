namespace AutoUpdater
{
    // Texts of the label and the final message box
    static class StringTable
    {
        public const string InitiateDownload = "Downloading update...";
        public const string PrepareFiles = "Preparing files...";
        public const string UpdateComplete = "Update complete.";
    }
}
