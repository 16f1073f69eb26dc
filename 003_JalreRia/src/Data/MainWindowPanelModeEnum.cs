namespace JalreRia.Data
{
    /// <summary>
    /// The panel the main window shows, chosen by the selected ribbon tab.
    /// </summary>
    internal enum MainWindowPanelModeEnum
    {
        System,
        Map,
        AlarmAndNotice,
        Progress,
        ExportAndPrintMap
    }
}
