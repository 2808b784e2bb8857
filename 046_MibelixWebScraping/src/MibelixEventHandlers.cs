/*
 * Delegate types for events raised while scraping: a finished download, parsed result data, the
 * next control page being loaded, a loaded control file and the end of processing. Each has its
 * own event args type.
 */
namespace Mibelix.WebScraping
{
    public delegate void DownloadCompletedEventHandler(object sender, DownloadCompletedEventArgs e);

    public delegate void ResultDataParsedEventHandler(object sender, ResultDataParsedEventArgs e);

    public delegate void NextControlPageLoadedEventHandler(object sender, NextControlPageLoadedEventArgs e);

    public delegate void ControlFileLoadedEventHandler(object sender, ControlFileLoadedEventArgs e);

    public delegate void ProcessCompletedEventHandler(object sender, ProcessCompletedEventArgs e);
}
