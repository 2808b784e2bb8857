/*
 * Holds the state shared across the app: the application and web-recording loggers, the settings
 * and the data source values. Each field is marked ThreadStatic, so every thread sees its own
 * copy.
 */
using Mibelix.WebScraping.Scraping;
using System;

namespace Mibelix.WebScraping.App
{
    static class AppGlobal
    {
        [ThreadStatic]
        internal static AppLogger AppLogger = null;

        [ThreadStatic]
        internal static AppLogger WebRecordingLogger = null;

        [ThreadStatic]
        internal static Settings Settings = new Settings();

        [ThreadStatic]
        internal static DataSourceValues DataSourceValues = new DataSourceValues();
    }
}
