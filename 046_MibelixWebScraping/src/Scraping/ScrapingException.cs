/*
 * Exception type with only a message constructor, so callers can catch it apart from other
 * exceptions.
 */
using System;

namespace Mibelix.WebScraping.Scraping
{
    public class ScrapingException : Exception
    {
        public ScrapingException(string message) : base(message)
        {
        }
    }
}
