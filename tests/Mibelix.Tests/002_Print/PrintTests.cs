/*
 * Tests of the print engine's page layout. Document builds a PrintDirector with a header, a
 * footer, a heading, a text and a table of fixed-height rows. Each test then calls CreatePages and
 * inspects the DrawPage objects in pd.Pages: drawObjects holds the body content and frameObjects
 * holds the header and footer. Two tests also write a PDF with PdfExport.Write to a temp file,
 * which is deleted in finally, and one opens frmPrintPreview on the finished pages. Texts, which
 * filters a page's text items by prefix, is how the tests find rows and captions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mibelix.Banco.Print;
using Mibelix.Banco.Print.Drawing;
using Mibelix.Banco.Print.Forms;
using Mibelix.Banco.Print.Helpers;
using Mibelix.Banco.Print.Objects;
using Xunit;

namespace Mibelix.Tests
{
  // The print engine keeps its design and orientation in statics, so its tests run one after another.
  [Collection("002_Print")]
  public class PrintTests
  {
    /// <summary>
    /// The design file is resolved next to the test binaries, so Skin/Print/print1.xml must be
    /// copied to the output folder. It supplies the styles that the tests check, such as the bold
    /// heading style.
    /// </summary>
    private static readonly string Design = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Skin", "Print", "print1.xml");

    // Page header, a heading, a text and a table of `rows` rows of fixed height 100 (10 mm).
    private static PrintDirector Document(int rows, bool demo)
    {
      PrintDirector pd = new PrintDirector();
      pd.Landscape = false;
      pd.DesignFilename = Design;
      pd.IsDemo = demo;
      string[] header = { "Umsätze", "Konto 1", "", "", "", null };
      pd.DefaultHeader.DrawHeader(ref header);
      // The "{page}" placeholder is replaced on each page by that page's number. The layout test
      // checks this as "Seite 1", "Seite 2" and so on.
      string[] footer = { "Test", null, "", "", "Seite {page}", null };
      pd.DefaultFooter.DrawFooter(ref footer);

      Table tb = pd.CreateTable(1);
      tb.Columns.Add("Nr", "Nr", 300, eHorizontalAlignment.Left, eVerticalAlignment.Top);
      tb.Columns.Add("Text", "Text", 1500, eHorizontalAlignment.Left, eVerticalAlignment.Top);
      for (int i = 1; i <= rows; i++)
      {
        TableRow tr = tb.Rows.Add();
        tr.Height = 100;
        tr.Cells["Nr"].Text = "Zeile " + i;
        // Cells can be reached by column name or by index, so index 1 is the "Text" column.
        tr.Cells[1].Text = "Buchung";
      }
      // The heading and paragraph come before the table, so page 1 holds fewer rows than the later
      // pages. The layout test therefore counts page 1 separately as onFirst.
      Block bl = pd.NewBlock("Tabelle", "1");
      bl.AddHeader(1, "Umsätze", "01.01.2024");
      bl.AddText(1, "Ein Absatz Text vor der Tabelle.");
      bl.AddTable(tb);
      return pd;
    }

    /// <summary>
    /// Only text items whose text starts with the prefix are returned. "Zeile " matches only the
    /// row cells, and "Nr" matches only the column caption.
    /// </summary>
    private static List<DrawItem> Texts(DrawPage page, string start)
    {
      return page.drawObjects.Where(d => d.Kind == eDrawItemKind.Text && d.Text.StartsWith(start)).ToList();
    }

    [Fact]
    public void Layout_TeiltTabelleAmSeitenendeMitKopfAufJederSeite()
    {
      // 80 rows of height 100 need at least three pages, which is asserted further down.
      PrintDirector pd = Document(80, false);
      string pdf = Path.GetTempFileName();
      try
      {
        pd.CreatePages();
        PdfExport.Write(pd, pdf, null);

        // Every row once, in order; each page stops at the last row that fits.
        List<string> rows = new List<string>();
        // A fresh table is created only to read the default CellPadding. A cell's text Y lies that
        // padding below the top of its row.
        int pad = pd.CreateTable(1).CellPadding;
        for (int n = 1; n <= pd.Pages.Count; n++)
        {
          DrawPage page = pd.Pages.Item(n);
          // Header and footer items go to frameObjects, and exactly one of each is expected on
          // every page.
          Assert.Single(page.frameObjects, d => d.Text == "Umsätze");
          Assert.Single(page.frameObjects, d => d.Text == "Seite " + n);
          // the column caption row starts every following page
          if (n > 1) Assert.Equal(Texts(page, "Nr").Single().Bounds.Y, page.drawObjects.Where(d => d.Kind == eDrawItemKind.Text).Min(d => d.Bounds.Y));
          List<DrawItem> cells = Texts(page, "Zeile ");
          rows.AddRange(cells.Select(c => c.Text));
          // Last row's top (text Y minus padding) plus the row height 100 gives the bottom of the
          // last row.
          int bottom = cells.Max(c => c.Bounds.Y) - pad + 100;
          Assert.True(bottom <= page.DrawBounds.Bottom);
          // The row must fit, and one more row of 100 must not fit on any page but the last.
          // Together these show that a page breaks only when the next row does not fit.
          if (n < pd.Pages.Count) Assert.True(bottom + 100 > page.DrawBounds.Bottom);
        }
        // All 80 rows appear in order, so no row is lost or duplicated across the page breaks.
        Assert.Equal(Enumerable.Range(1, 80).Select(i => "Zeile " + i), rows);

        // pages: the rest after page 1 in full pages of (height - caption row) / 100 rows
        DrawPage p2 = pd.Pages.Item(2);
        // The caption row's height is the gap from the page top to the first row's top. For
        // example, if the first row's text sits at Top + pad + 100, captionRow is 100.
        int captionRow = Texts(p2, "Zeile ").Min(c => c.Bounds.Y) - pad - p2.DrawBounds.Top;
        int perPage = (p2.DrawBounds.Height - captionRow) / 100;
        int onFirst = Texts(pd.Pages.Item(1), "Zeile ").Count;
        // Example: with a drawable height of 2700 and captionRow 100, perPage is 26. If onFirst is
        // 20, then (80 - 20 + 25) / 26 = 3 further pages, which gives 4 in all.
        Assert.Equal(1 + (80 - onFirst + perPage - 1) / perPage, pd.Pages.Count);
        Assert.True(pd.Pages.Count >= 3);

        // the PDF is readable and has the same pages
        byte[] bytes = File.ReadAllBytes(pdf);
        // Every PDF file starts with the ASCII bytes "%PDF".
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
        // iTextSharp's PdfReader reopens the written file, and its page count must match the
        // layout.
        Assert.Equal(pd.Pages.Count, new iTextSharp.text.pdf.PdfReader(bytes).NumberOfPages);
      }
      finally
      {
        // GetTempFileName has already created the file, so it is removed even when an assertion
        // fails.
        File.Delete(pdf);
      }
    }

    [Fact]
    public void Layout_LangerTextWirdVorDemFolgendenObjektFortgesetzt()
    {
      PrintDirector pd = new PrintDirector();
      pd.Landscape = false;
      pd.DesignFilename = Design;
      Block bl = pd.NewBlock("Text", "1");
      // The 200 lines are joined with '\n' into one text object, which is too long for a single
      // page.
      bl.AddText(1, string.Join("\n", Enumerable.Range(1, 200).Select(i => "Absatz " + i)));
      bl.AddText(1, "Ende");
      pd.CreatePages();

      // the text after the long one comes last, after every continuation of the long text
      List<string> texts = pd.Pages.SelectMany(p => p.drawObjects.Where(d => d.Kind == eDrawItemKind.Text)).Select(d => d.Text).ToList();
      Assert.True(pd.Pages.Count >= 2);
      Assert.Equal("Ende", texts.Last());
      // "Ende" must come last and only once, so continuations of the long text neither follow it
      // nor repeat it.
      Assert.Single(texts, t => t == "Ende");
    }

    [Fact]
    public void Demo_StempelAufJederSeite()
    {
      PrintDirector pd = Document(40, true);
      pd.CreatePages();

      Assert.True(pd.Pages.Count >= 2);
      // With IsDemo set, every page carries exactly one "DEMOVERSION" text.
      Assert.All(pd.Pages, p => Assert.Single(p.drawObjects, d => d.Text == "DEMOVERSION"));
    }

    [Fact]
    public void BlindOutput_ProtokollAusXmlOhneDialog()
    {
      PrintDirector pd = new PrintDirector();
      pd.DesignFilename = Design;
      // The page content comes from the protocol XML. The styles XML maps each element name to a
      // style number of the design; for example, h2 uses style 2 and text uses style 1.
      pd.doBlindOutput(eBlindOutput.eProtocol,
        "<protocol><caption>Protokoll Abruf</caption>" +
        "<entry><is_heading>true</is_heading><text>Konto 1</text></entry>" +
        "<entry><is_heading>false</is_heading><text>3 Umsätze abgeholt</text></entry></protocol>",
        "<styles><spacer>1</spacer><h1>1</h1><h2>2</h2><h3>3</h3><text>1</text></styles>");
      string pdf = Path.GetTempFileName();
      try
      {
        pd.CreatePages();
        PdfExport.Write(pd, pdf, null);
      }
      finally
      {
        File.Delete(pdf);
      }

      DrawPage page = pd.Pages.Item(1);
      Assert.Equal(1, pd.Pages.Count);
      List<DrawItem> texts = page.drawObjects.Where(d => d.Kind == eDrawItemKind.Text).ToList();
      // The caption comes first, then the entries in document order, all on a single page.
      Assert.Equal(new[] { "Protokoll Abruf", "Konto 1", "3 Umsätze abgeholt" }, texts.Select(d => d.Text));
      // heading style 2 of print1.xml is bold, the text style is not
      Assert.True(texts[1].Font.Bold);
      Assert.False(texts[2].Font.Bold);
    }

    [Fact]
    public void Vorschau_ZeigtDieSeiten()
    {
      PrintDirector pd = Document(40, false);
      pd.CreatePages();
      // Disposing the form in the using block releases it even if an assertion fails.
      using (frmPrintPreview frm = new frmPrintPreview(pd))
      {
        frm.Show();
        // Asking for page 99, beyond the last page, must leave the preview on the last page, as
        // the next asserts show.
        frm.ShowPage(99);
        Assert.Equal(pd.Pages.Count, frm.PageCount);
        Assert.Equal(pd.Pages.Count, frm.CurrentPage);
        frm.Close();
      }
    }
  }
}
