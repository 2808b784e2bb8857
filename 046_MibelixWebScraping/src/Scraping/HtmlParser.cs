/*
 * Turns scraped HTML from account pages into JSON arrays of strings wrapped in an HtmlResult.
 * ParseResult loads the source into the shared HtmlDocument field and dispatches the work. Sales
 * and pending sales go to a table parser when the page holds a table, and otherwise to a walker
 * over div or li elements that recognizes several row layouts by CSS class. Balance requests scan
 * the page text for a keyword and an amount. Settings flags in AppGlobal.Settings switch on
 * layout-specific handling in several helpers, and TrimHtmlValue normalizes whitespace and
 * entities in most emitted values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Mibelix.WebScraping.App;

using HtmlAgilityPack;

using Newtonsoft.Json.Linq;

namespace Mibelix.WebScraping.Scraping
{
    /// <summary>
    /// Not meant to be shared between threads or overlapping calls, because all private helpers
    /// read the one document loaded by the latest ParseResult call.
    /// </summary>
    internal class HtmlParser
    {
        /// <summary>
        /// Reused for every call: LoadHtml replaces its content, so results of earlier calls must
        /// already be turned into strings, which they are, since HtmlResult carries JSON text only.
        /// </summary>
        private readonly HtmlDocument _htmlDoc = new HtmlDocument();

        /// <summary>
        /// Defaults to sales parsing.
        /// </summary>
        public HtmlResult ParseResult(string htmlSource)
        {
            return ParseResult(htmlSource, ControlFile.ResultDataType.Sales);
        }

        /// <summary>
        /// Any data type other than Sales, PendingSales or Balance skips all three branches and
        /// returns the freshly constructed HtmlResult untouched.
        /// </summary>
        public HtmlResult ParseResult(string htmlSource, ControlFile.ResultDataType dataType)
        {
            var result = new HtmlResult();
            // Must run before any branch, since IsTable, IsDkb, ParseBalance and the div walker
            // all read _htmlDoc rather than the source string.
            _htmlDoc.LoadHtml(htmlSource);

            if (dataType == ControlFile.ResultDataType.Sales)
            {
                result = ParseSales();
            }

            // Pending sales share the sales parser, so both produce the same row shapes.
            if (dataType == ControlFile.ResultDataType.PendingSales)
            {
                result = ParseSales();
            }

            if (dataType == ControlFile.ResultDataType.Balance)
            {
                result = ParseBalance();
            }

            return result;
        }

        /// <summary>
        /// Only the first table in the document is parsed, and only when one exists; pages with no
        /// table at all fall back to the div/li walker.
        /// </summary>
        private HtmlResult ParseSales()
        {
            var result = new HtmlResult();
            if (IsTable())
            {
                var table = GetTable();
                // GetTable repeats the lookup IsTable just made, so it is non-null here whenever
                // IsTable returned true.
                if (table != null)
                {
                    result = ParseHtmlTable(table);
                }
            }
            else
            {
                result = ParseHtmlDiv2();
            }

            return result;
        }

        /// <summary>
        /// Header stays unset, and Data is a JSON array holding at most one string, for example
        /// ["1.234,56 EUR"], or "[]" when no keyword or amount is found.
        /// </summary>
        private HtmlResult ParseBalance()
        {
            var result = new HtmlResult();
            var jsonArray = new JArray();
            // InnerText of the whole document joins the text of all nodes, so a keyword and an
            // amount may come from different elements.
            var trimmedValue = _htmlDoc.DocumentNode.InnerText;
            trimmedValue = TrimHtmlValue(trimmedValue);

            var balance = "";
            if (HasBalanceTerm(trimmedValue))
            {
                balance = GetAmount(trimmedValue);
                if (balance != "")
                {
                    jsonArray.Add(new JValue(balance));
                }
            }

            result.Data = jsonArray.ToString();
            return result;
        }

        /// <summary>
        /// Case-insensitive search for any of the four words, so "SALDO" or "Verbraucht" also
        /// match. Any of the five settings flags checked below forces true regardless of the text,
        /// so for those pages only GetAmount decides whether a balance is emitted.
        /// </summary>
        private bool HasBalanceTerm(string str)
        {
            var result = false;

            var list = new List<string>();

            list.Add(@"(Saldo|Kontostand|Guthaben|verbraucht)");

            const RegexOptions options = RegexOptions.IgnoreCase;
            foreach (var pattern in list)
            {
                var match = Regex.Match(str, pattern, options);
                if (match.Success)
                {
                    result = true;
                    break;
                }
            }

            if (App.AppGlobal.Settings.IsBarclaysTagesgeld)
            {
                result = true;
            }

            if (App.AppGlobal.Settings.IsMilesAndMore)
            {
                result = true;
            }

            if (App.AppGlobal.Settings.IsSantander)
            {
                result = true;
            }

            if (App.AppGlobal.Settings.IsN26)
            {
                result = true;
            }

            if (App.AppGlobal.Settings.IsC24)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Tries the three patterns in order and keeps the first match. The named amount group
        /// includes the trailing currency or H/S marker, so "Guthaben: 1.234,56 EUR" yields
        /// "1.234,56 EUR". The digit part allows up to ten leading digits, dot-grouped thousands
        /// and an optional two-digit comma fraction: in "1.234,56" the pieces are "1", ".234" and
        /// ",56".
        /// </summary>
        private string GetAmount(string str)
        {
            var result = "";
            var list = new List<string>();

            list.Add(@"(Guthaben:[ ]?)(?<amount>(?:[-+]?[0-9]{1,10}(?:\.[0-9]{3})*(?:,[0-9]{2})?)[ ]?(?:EUR|Euro|€|&euro;|H|S))");
            list.Add(@"(Verbraucht[ ]?)(?<amount>(?:[-+]?[0-9]{1,10}(?:\.[0-9]{3})*(?:,[0-9]{2})?)[ ]?(?:EUR|Euro|€|&euro;|H|S))");
            // Catch-all: the first amount followed by a currency word or an H or S marker anywhere
            // in the text. With IgnoreCase, lowercase h or s also count as markers.
            list.Add(@"(?<amount>(?:[-+]?[0-9]{1,10}(?:\.[0-9]{3})*(?:,[0-9]{2})?)[ ]?(?:EUR|Euro|€|&euro;|H|S))");

            const RegexOptions options = RegexOptions.IgnoreCase;
            foreach (var pattern in list)
            {
                var match = Regex.Match(str, pattern, options);
                if (match.Success)
                {
                    result = match.Groups["amount"].Value;

                    // Text mentioning "Verbraucht" without "Guthaben:" is read as a used amount
                    // and made negative, e.g. "Verbraucht 50,00 EUR" becomes "-50,00 EUR". Text
                    // containing both keeps its sign as matched.
                    if (str.ContainsIgnoreCase("Verbraucht"))
                    {
                        if (!str.ContainsIgnoreCase("Guthaben:"))
                        {
                            result = "-" + result;
                        }
                    }

                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Header and Data are both JSON text: the header is a flat array of strings, the data an
        /// array of row arrays.
        /// </summary>
        private HtmlResult ParseHtmlTable(HtmlNode table)
        {
            var result = new HtmlResult();
            result.Header = ParseTableHeader(table);
            result.Data = ParseTableData(table);
            return result;
        }

        /// <summary>
        /// Returns "" rather than "[]" when there is no header row or it has fewer than three
        /// cells, since ParseHtmlRow returns an empty list for those.
        /// </summary>
        private string ParseTableHeader(HtmlNode table)
        {
            var result = "";
            var headRow = GetTableHeaderRow(table);
            if (headRow != null)
            {
                var headValues = ParseHtmlRow(headRow);

                if (headValues.Count > 0)
                {
                    var jsonArray = new JArray();
                    foreach (var value in headValues)
                    {
                        jsonArray.Add(new JValue(value));
                    }

                    result = jsonArray.ToString();
                }
            }

            return result;
        }

        private string ParseTableData(HtmlNode table)
        {
            var result = "";
            var jsonArray = new JArray();
            var rows = table.SelectNodes("./*/tr");

            if (rows != null)
            {
                for (var i = 0; i < rows.Count; i++)
                {
                    var tr = rows[i];

                    if (tr.ParentNode.Name == "thead")
                    {
                        continue;
                    }

                    var values = ParseHtmlRow(tr);
                    // Rows with fewer than three cells, or whose values were all filtered out, are
                    // dropped, so the data array can be shorter than the row count.
                    if (values.Count > 0)
                    {
                        var rowArray = new JArray();
                        foreach (var value in values)
                        {
                            rowArray.Add(new JValue(value));
                        }

                        jsonArray.Add(rowArray);
                    }
                }
            }

            result = jsonArray.ToString();
            return result;
        }

        /// <summary>
        /// A row with fewer than three td or th cells returns an empty list. Each cell with
        /// children is split into its non-empty leaf text nodes, so one cell can add several values
        /// and rows of one table may differ in length. Under the IsDkb condition, empty values,
        /// "Details" and labels that merely contain "Betrag" are dropped.
        /// </summary>
        private List<string> ParseHtmlRow(HtmlNode tr)
        {
            var result = new List<string>();

            var headColumns = tr.SelectNodes("td|th");

            if (headColumns != null)
            {
                if (headColumns.Count < 3)
                {
                    return result;
                }

                for (var i = 0; i < headColumns.Count; i++)
                {
                    var column = headColumns[i];
                    if (column.HasChildNodes)
                    {
                        // GetContentNodes already excludes whitespace-only leaves, yet a value can
                        // still become "" here: a leaf holding just "&nbsp;" turns into a single
                        // space in TrimHtmlValue and is then trimmed away.
                        var nodes = GetContentNodes(column);
                        for (var j = 0; j < nodes.Count; j++)
                        {
                            var value = TrimHtmlValue(nodes[j].InnerText.Trim());
                            // IsDkb re-reads the document for every value; its answer depends only
                            // on the loaded document, so it is the same for the whole call.
                            if (IsDkb())
                            {
                                if (value == "")
                                {
                                    continue;
                                }

                                if (value == "Details")
                                {
                                    continue;
                                }

                                // Drops longer labels that contain "Betrag" but keeps a cell that
                                // is exactly "Betrag".
                                if (value.Contains("Betrag") && value != "Betrag")
                                {
                                    continue;
                                }
                            }

                            result.Add(value);
                        }
                    }
                    else
                    {
                        // In HtmlAgilityPack text is a child node, so this branch only sees cells
                        // with no children at all, whose InnerText is normally empty. Such empty
                        // values are kept, preserving column position, except under the IsDkb
                        // condition.
                        var value = TrimHtmlValue(column.InnerText.Trim());
                        if (IsDkb() && value == "")
                        {
                            continue;
                        }

                        result.Add(value);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Walks every div, or li under two settings flags, and keeps elements with children that
        /// IsDivRow accepts. Each accepted element is turned into rows by the first matching
        /// layout: class-prefix groups, transaction-list item containers, the flag-specific li
        /// layout, then a generic leaf-text layout. Descendants also yields nested elements, so an
        /// accepted element inside another accepted one is processed again on its own.
        /// </summary>
        private HtmlResult ParseHtmlDiv2()
        {
            var result = new HtmlResult();
            var jsonArray = new JArray();

            var searchTag = "div";

            if (App.AppGlobal.Settings.IsBarclaysTagesgeld)
            {
                searchTag = "li";
            }

            if (App.AppGlobal.Settings.IsSantanderKreditkarte)
            {
                searchTag = "li";
            }


            // With searchTag "li", IsDivRow still decides by class, so li elements need one of its
            // listed classes.
            var groups = _htmlDoc.DocumentNode.Descendants(searchTag);

            foreach (var group in groups)
            {
                if (group.HasChildNodes)
                {
                    if (IsDivRow(@group))
                    {
                        var row = @group;

                        var jsonRow = new JArray();
                        // A group element carries one date heading (its direct h2 child) and any
                        // number of li transactions. Each li becomes a four-column row: date,
                        // counterparty text, amount text, label text.
                        if (IsAdac(row))
                        {
                            var dateFormat = "";
                            var senderNode = row.Element("h2");

                            if (senderNode != null)
                            {
                                var date = senderNode.InnerText.Trim();
                                // A group headed "vorgemerkt" (any case) is skipped entirely,
                                // including all its transactions, since continue moves on to the
                                // next outer element.
                                if (date?.ToLower() == "vorgemerkt")
                                {
                                    continue;
                                }
                                else if (date?.ToLower() == "heute")
                                {
                                    // Relative headings become the short date string of the
                                    // current culture, so the output format follows the machine's
                                    // locale.
                                    var today = DateTime.Now;
                                    date = today.ToShortDateString();
                                }
                                else if (date?.ToLower() == "gestern")
                                {
                                    var yesterday = DateTime.Now;
                                    yesterday = yesterday.AddDays(-1);
                                    date = yesterday.ToShortDateString();
                                }
                                else
                                {
                                    date = ParseDatum_Adac(date);
                                }

                                // Stays "" when the group has no direct h2 child or
                                // ParseDatum_Adac fails, yet the transactions are still emitted
                                // with that empty date.
                                dateFormat = date;
                            }

                            var transactions = row.Descendants("li");

                            foreach (var transaction in transactions)
                            {
                                var subject = "";
                                var stake = "";
                                var payee = "";

                                jsonRow = new JArray();

                                var tags = transaction.Descendants("div");

                                foreach (var tag in tags)
                                {
                                    // Class values are matched by substring, so class names
                                    // carrying extra prefixes or suffixes still match. When
                                    // several divs match the same kind, the last one in document
                                    // order wins.
                                    if (tag.Attributes["class"]?.Value?.Contains("transaction-item_counterparty") == true
                                        ||
                                        tag.Attributes["class"]?.Value?.Contains("reservation-list_counterparty") == true)
                                    {
                                        subject = tag.InnerText.Trim();
                                    }

                                    if (tag.Attributes["class"]?.Value?.Contains("transaction-item_amount") == true
                                        ||
                                        tag.Attributes["class"]?.Value?.Contains("reservation-list_amount") == true)
                                    {
                                        stake = tag.InnerText.Trim();
                                    }

                                    if (tag.Attributes["class"]?.Value?.Contains("transaction-item_label") == true
                                        ||
                                        tag.Attributes["class"]?.Value?.Contains("reservation-list_label") == true)
                                    {
                                        payee = tag.InnerText.Trim();
                                    }
                                }

                                jsonRow.Add(new JValue(dateFormat));
                                jsonRow.Add(new JValue(TrimHtmlValue(subject)));
                                jsonRow.Add(new JValue(TrimHtmlValue(stake)));
                                jsonRow.Add(new JValue(TrimHtmlValue(payee)));

                                jsonArray.Add(jsonRow);
                            }
                        }
                        else if (IsLbb(row))
                        {
                            // Builds up to four columns: date from the enclosing list's label
                            // (optional), amount (required), name (optional), and a final column
                            // that is always present. A missing date or name drops its column
                            // instead of leaving it empty, so later columns shift left.
                            jsonRow = new JArray();

                            // The date sits on the nearest kkb-transaction-list ancestor's direct
                            // label child, not inside the item, so items of one dated list all
                            // share that label.
                            var groupNode = row.Ancestors("kkb-transaction-list").FirstOrDefault();

                            if (groupNode != null)
                            {
                                var groupNode2 = groupNode.Element("label");
                                if (groupNode2 != null)
                                {
                                    var date = groupNode2.InnerText.Trim();

                                    // Only "heute" and "gestern" are converted, to today or
                                    // yesterday in the current culture's short format; any other
                                    // label text is passed through unchanged and untrimmed beyond
                                    // Trim.
                                    if (date?.ToLower() == "heute")
                                    {
                                        var today = DateTime.Now;
                                        date = today.ToShortDateString();
                                    }

                                    if (date?.ToLower() == "gestern")
                                    {
                                        var yesterday = DateTime.Now;
                                        yesterday = yesterday.AddDays(-1);
                                        date = yesterday.ToShortDateString();
                                    }

                                    jsonRow.Add(new JValue(date));
                                }
                            }



                            var valueNode = row.Descendants("div").Where(x => x.HasClass("transaction-list__item__balance-info-container__amount")).FirstOrDefault();
                            if (valueNode != null)
                            {
                                jsonRow.Add(new JValue(TrimHtmlValue(valueNode.InnerText.Trim())));
                            }
                            else
                            {
                                // Without an amount the whole item is discarded, even if a date
                                // column was already added to jsonRow.
                                continue;
                            }

                            var payeeNode = row.Descendants("div").Where(x => x.HasClass("transaction-list__item__details__name")).FirstOrDefault();

                            if (payeeNode != null)
                            {
                                jsonRow.Add(new JValue(TrimHtmlValue(payeeNode.InnerText.Trim())));
                            }


                            var subjectNode = row.Descendants("div").Where(x => x.HasClass("transaction-list__item__balance-info-container__state")).FirstOrDefault();

                            var bonusPointsNode = row.Descendants("ul").Where(x => x.HasClass("bonus-points-list")).FirstOrDefault();

                            // A bonus points list takes priority over the state text for the last
                            // column; with neither, an empty string keeps the column count stable.
                            if (bonusPointsNode != null)
                            {
                                jsonRow.Add(new JValue(TrimHtmlValue(bonusPointsNode.InnerText.Trim())));
                            }
                            else
                            {
                                if (subjectNode != null && subjectNode.InnerText.Trim() != "")
                                {
                                    jsonRow.Add(new JValue(TrimHtmlValue(subjectNode.InnerText.Trim())));
                                }
                                else
                                {
                                    jsonRow.Add(new JValue(""));
                                }
                            }

                            jsonArray.Add(jsonRow);

                        }
                        else if (App.AppGlobal.Settings.IsBarclaysTagesgeld)
                        {
                            // Fixed four-column row in the order date, value date, payee, amount;
                            // any part whose element is missing stays "".
                            var payee = "";
                            var date = "";
                            var valueDate = "";
                            var stake = "";

                            var subjectNode = row.Descendants("div").Where(x => x.HasClass("verwendungszweck")).FirstOrDefault();
                            if (subjectNode != null)
                            {
                                var subjectNode2 = subjectNode.Element("span");
                                if (subjectNode2 != null)
                                {
                                    // Uses InnerHtml rather than InnerText, so markup and entities
                                    // reach TrimHtmlValue, which turns "<br>" and the listed space
                                    // entities into spaces. Other tags remain in the value.
                                    payee = TrimHtmlValue(subjectNode2.InnerHtml.Trim());
                                }
                            }

                            // Takes the second div descendant in document order by position, not
                            // by class, and only its direct text, so text in nested children is
                            // ignored.
                            var vorgangNode = row.Descendants("div").ElementAtOrDefault(1);
                            if (vorgangNode != null)
                            {
                                date = TrimHtmlValue(vorgangNode.GetDirectInnerText().Trim());
                            }

                            var wertstellungNode = row.Descendants("div").Where(x => x.HasClass("wertstellung")).FirstOrDefault();
                            if (wertstellungNode != null)
                            {
                                var wertstellungNode2 = wertstellungNode.Element("span");
                                if (wertstellungNode2 != null)
                                {
                                    valueDate = TrimHtmlValue(wertstellungNode2.InnerText.Trim());
                                }
                            }

                            var betragNode = row.Descendants("div").Where(x => x.HasClass("betrag")).FirstOrDefault();
                            if (betragNode != null)
                            {
                                var betragNode2 = betragNode.Element("span");
                                if (betragNode2 != null)
                                {
                                    stake = TrimHtmlValue(betragNode2.InnerText.Trim());
                                }
                            }

                            jsonRow.Add(new JValue(date));
                            jsonRow.Add(new JValue(valueDate));
                            jsonRow.Add(new JValue(payee));
                            jsonRow.Add(new JValue(stake));

                            jsonArray.Add(jsonRow);
                        }
                        else
                        {
                            jsonRow = new JArray();
                            // Generic layout: one column per non-empty leaf text, in document
                            // order.
                            var headColumns = GetContentNodes(row);

                            var addToPrevious = "";

                            // Under this flag the row starts with the trimmed text of the node
                            // just before the nearest div ancestor. PreviousSibling may be a
                            // whitespace text node, in which case an empty string is added.
                            if (App.AppGlobal.Settings.IsSantander)
                            {
                                var parent = row.Ancestors("div").FirstOrDefault();
                                if (parent != null)
                                {
                                    var previous = parent.PreviousSibling;
                                    if (previous != null)
                                    {
                                        jsonRow.Add(new JValue(previous.InnerText.Trim()));
                                    }
                                }
                            }

                            for (var j = 0; j < headColumns.Count; j++)
                            {
                                var value = headColumns[j].InnerText.Trim();

                                // "ENTFERNT" leaves are dropped in every generic layout, before
                                // the sign handling below.
                                if (value == "ENTFERNT")
                                {
                                    continue;
                                }

                                if (App.AppGlobal.Settings.IsSantander)
                                {
                                    var trimmedvalue = TrimHtmlValue(value);

                                    jsonRow.Add(new JValue(trimmedvalue));

                                    continue;
                                }


                                // A leaf holding only "-" or "+" is held back and prefixed to the
                                // next value, so leaves "-" and "12,50 €" become one column
                                // "-12,50 €". A sign in the last leaf is never emitted.
                                if (value == "-" || value == "+")
                                {
                                    addToPrevious = value;
                                }
                                else
                                {
                                    jsonRow.Add(new JValue(TrimHtmlValue(addToPrevious + value)));
                                    addToPrevious = "";
                                }


                            }

                            // The row is appended even when it has no columns, so "[]" entries can
                            // appear in the output.
                            jsonArray.Add(jsonRow);
                        }
                    }
                }
            }

            result.Data = jsonArray.ToString();

            return result;
        }

        /// <summary>
        /// Any table anywhere in the document counts, including layout tables.
        /// </summary>
        private bool IsTable()
        {
            var tableNode = _htmlDoc.DocumentNode.Descendants("table").FirstOrDefault();
            return tableNode != null;
        }

        /// <summary>
        /// Checks the whole document, not a particular table.
        /// </summary>
        private bool HasTableHead()
        {
            var tableNode = _htmlDoc.DocumentNode.Descendants("thead").FirstOrDefault();
            return tableNode != null;
        }

        private HtmlNode GetTable()
        {
            var tableNode = _htmlDoc.DocumentNode.Descendants("table").FirstOrDefault();
            return tableNode;
        }

        /// <summary>
        /// The XPath starts with "//", so it searches the whole document from the root: the first
        /// thead row anywhere is returned, even one belonging to a table other than the argument.
        /// </summary>
        private HtmlNode GetTableHeaderRow(HtmlNode table)
        {
            var row = table.SelectSingleNode("//thead/tr");
            return row;
        }

        /// <summary>
        /// HasClass matches whole class tokens; the two StartsWith checks look at the raw class
        /// attribute, so those prefixes only match when they are the first class listed. The class
        /// names with hashed suffixes must match exactly.
        /// </summary>
        private bool IsDivRow(HtmlNode divNode)
        {
            var result = false;
            if (divNode.HasClass("row"))
            {
                return true;
            }

            if (divNode.HasClass("button-box-container"))
            {
                return true;
            }

            if (divNode.HasClass("umsatz-item") && !divNode.HasClass("umsatzliste-head"))
            {
                return true;
            }

            if (divNode.HasClass("transaction-list__item__container"))
            {
                return true;
            }

            if (divNode.Attributes["class"] != null && divNode.Attributes["class"].Value != null
                && divNode.Attributes["class"].Value.StartsWith("transaction-list_group"))
            {
                return true;
            }

            if (divNode.Attributes["class"] != null && divNode.Attributes["class"].Value != null
                && divNode.Attributes["class"].Value.StartsWith("reservation-list_reservationList"))
            {
                return true;
            }

            if (divNode.HasClass("card-wrapper"))
            {
                return true;
            }

            if (divNode.HasClass("cardsListItem__cardsListItemWrapper___6xYDa"))
            {
                return true;
            }

            if (divNode.HasClass("SBMovementListDropdown__movementElement_wrapper___snA8V"))
            {
                return true;
            }

            if (divNode.HasClass("SBMovementListDropdown__movementElement_wrapper___RwYyU"))
            {
                return true;
            }


            return result;
        }

        /// <summary>
        /// Leaf nodes with non-whitespace text, which in HtmlAgilityPack are mainly text nodes.
        /// Under the first settings flag, two or more leaves are joined with single spaces into one
        /// node created from that text, so the caller sees a single column.
        /// </summary>
        private List<HtmlNode> GetContentNodes(HtmlNode row)
        {
            List<HtmlNode> result = null;

            result = row.Descendants().Where(x => !x.HasChildNodes && x.InnerText.Trim() != "").ToList();

            if (App.AppGlobal.Settings.IsBarclaysTagesgeld)
            {
                if (result.Count > 1)
                {
                    var text = String.Join(" ", result.Select(node => node.InnerText));
                    result.Clear();
                    result.Add(HtmlNode.CreateNode(text));
                }
            }

            return result;
        }

        /// <summary>
        /// Case-sensitive. The number group may be empty, so the second match succeeds whenever a
        /// currency marker is present, and the result is true exactly when the first match
        /// succeeds.
        /// </summary>
        private bool IsCurrency(string text)
        {
            var result = false;
            var containsCurrency = false;

            var match = Regex.Match(text, @"EUR|Euro|€|&euro;");
            if (match.Success)
            {
                containsCurrency = true;
            }

            if (containsCurrency)
            {
                match = Regex.Match(text, @"([0-9, ]*)(?:EUR|Euro|€|&euro;)");
                if (match.Success)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Case-sensitive test for any of the four currency markers anywhere in the text.
        /// </summary>
        private bool HasEuro(string text)
        {
            var result = false;

            var match = Regex.Match(text, @"EUR|Euro|€|&euro;");
            if (match.Success)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// The first trim covers only newline, tab and space at the ends, so a trailing '\r'
        /// survives it, but it becomes a space below and the final trim removes it. Example: "
        /// a\r\n\tb " becomes "a\r\n\tb", then "a   b" after the replacements, then "a b" after
        /// collapsing.
        /// </summary>
        private string TrimHtmlValue(string value)
        {
            var trimChars = new[] { '\n', '\t', ' ' };
            value = value.Trim(trimChars);
            value = value.Replace("\n", " ");
            value = value.Replace("\t", " ");
            value = value.Replace('\n', ' ');
            value = value.Replace('\r', ' ');

            // Only these four named entities and the literal "<br>" are replaced; other entities
            // stay as written.
            value = value.Replace("&nbsp;", " ");
            value = value.Replace("&emsp;", " ");
            value = value.Replace("&ensp;", " ");
            value = value.Replace("&thinsp;", " ");

            value = value.Replace("<br>", " ");

            // Each pass roughly halves a run of spaces (four become two, two become one), so ten
            // passes fully collapse runs of up to 1024 spaces.
            for (int i = 1; i <= 10; i++)
            {
                value = value.Replace("  ", " ");
            }

            value = value.Trim(trimChars);
            return value;
        }

        /// <summary>
        /// Day is the first one or two digits followed by '.', and month is the last of the German
        /// abbreviations found, since the loop does not break (matching is case-sensitive). The
        /// year is the current one, moved back by one when the result lies after today, so a
        /// December day read in January lands in the previous year.
        /// </summary>
        private string ParseDatum_Adac(string text)
        {
            try
            {
                var date = new DateTime();

                var tag = 0;
                var monat = 0;
                var jahr = DateTime.Now.Year;

                var match = Regex.Match(text, @"(?<tag>[0-9]{1,2})(?:[.])");
                if (match.Success)
                {
                    if (match.Groups.Count >= 2)
                    {
                        int.TryParse(match.Groups["tag"].Value, out tag);
                    }
                }

                var months = new List<string>() { "Jan", "Feb", "Mär", "Apr", "Mai", "Jun", "Jul", "Aug", "Sep", "Okt", "Nov", "Dez" };
                for (int i = 0; i < months.Count; i++)
                {
                    var monthRegex = months[i];
                    match = Regex.Match(text, monthRegex);
                    if (match.Success)
                    {
                        monat = i + 1;
                    }
                }

                // When no day or no month is found, the zero value makes this constructor throw,
                // and the catch turns that into an empty string; a 29 February in a non-leap
                // current year fails the same way.
                date = new DateTime(jahr, monat, tag);

                if (date > DateTime.Now.Date)
                {
                    date = date.AddYears(-1);
                }

                return date.ToShortDateString();
            }
            catch (Exception)
            {

            }

            return "";
        }

        /// <summary>
        /// Splits "dd.mm.yyyy - name" into [date, name]. Text that does not fit yields [text, ""],
        /// and a null text throws inside Regex.Match, so the result is an empty array.
        /// </summary>
        private string[] ParseDatum_Santander(string text)
        {
            try
            {
                var datePayee = string.Empty;
                var payee = string.Empty;

                var match = Regex.Match(text, @"(?<datum>\d{2}\.\d{2}\.\d{4})( - )(?<name>.*)");
                if (match.Success)
                {
                    if (match.Groups.Count >= 3)
                    {
                        datePayee = match.Groups["datum"].Value;
                        payee = match.Groups["name"].Value;
                    }
                    else
                    {
                        datePayee = text;
                    }
                }
                else
                {
                    datePayee = text;
                }

                return new[] { datePayee, payee };
            }
            catch (Exception)
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Same two class-prefix tests as in IsDivRow. A null node yields false.
        /// </summary>
        private bool IsAdac(HtmlNode node)
        {
            var result = false;

            if (node != null)
            {
                if (node.Attributes["class"] != null && node.Attributes["class"].Value != null
                    && node.Attributes["class"].Value.StartsWith("transaction-list_group"))
                {
                    result = true;
                }

                if (node.Attributes["class"] != null && node.Attributes["class"].Value != null
                    && node.Attributes["class"].Value.StartsWith("reservation-list_reservationList"))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Same class token that IsDivRow accepts; the div walker checks it only after IsAdac has
        /// returned false.
        /// </summary>
        private bool IsLbb(HtmlNode node)
        {
            var result = false;

            if (node != null)
            {
                if (node.HasClass("transaction-list__item__container"))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// True only when the document's very first node is a table carrying that class, so leading
        /// whitespace, a comment or a doctype before it makes this false. An empty document, where
        /// FirstChild is null, ends in the catch and also gives false.
        /// </summary>
        private bool IsDkb()
        {
            var result = false;

            try
            {
                var node = _htmlDoc.DocumentNode.FirstChild;
                if (node.Name.ToLower() == "table" && node.HasClass("creditcardtransactionsTable"))
                {
                    result = true;
                }
            }
            catch (Exception)
            {

            }

            return result;
        }
    }
}
