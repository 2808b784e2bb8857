/*
 * Builds a paged print layout from named blocks of content objects and produces XML-driven
 * protocol and ESIS documents. Callers add blocks through NewBlock and fill them with objects;
 * CreatePages then rebuilds the Pages collection, measuring each object against the space left on
 * the current page and opening new pages as needed. The most recently constructed PrintDirector is
 * kept in a static field, and the default header and footer are static too, so they are shared by
 * every instance and rebuilt whenever a design file is loaded. The Landscape setting is pushed
 * into static DrawBase state used by the drawing classes. doDispose releases the images held by
 * pages and block objects once output is finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using Mibelix.Banco.Print.Design;
using Mibelix.Banco.Print.Objects;
using Mibelix.Banco.Print.Drawing;
using Mibelix.Banco.Print.Classes;

namespace Mibelix.Banco.Print
{
	#region PrintDirector

	/// <summary>
	/// Owns the block dictionary and the page collection, and subscribes to the application-wide
	/// exception events when constructed.
	/// </summary>
	[Serializable]
    public class PrintDirector
    {
		/// <summary>
		/// The chosen value is only stored in Textverarbeitung; nothing in this class reads it.
		/// </summary>
		public enum eTextverarbeitung
		{
			MicrosoftWord,
			OpenOfficeWriter
		};

		/// <summary>
		/// Every constructor call overwrites this with the new instance, so getInstance returns the
		/// last PrintDirector built, or null if none has been built yet.
		/// </summary>
		public static PrintDirector _instance = null;		

		#region memberVariables

		/// <summary>
		/// Static, so all instances share one header and footer. The DesignFilename setter
		/// recreates both right after Designs.Load, so they are built while the newly loaded design
		/// is current.
		/// </summary>
		private static Drawing.Header m_DefaultHeader = new Drawing.Header();
        private static Drawing.Footer m_DefaultFooter = new Drawing.Footer();

		#endregion

		#region properties

		public eTextverarbeitung Textverarbeitung { get; set; }

		/// <summary>
		/// Backing field for Landscape; the value that matters for drawing is the static copy the
		/// setter writes into DrawBase.
		/// </summary>
		private bool _landscape = false;
		public bool Landscape
		{
			get { return _landscape; }
			// Mirrors the value into the static DrawBase.Landscape, so the last assignment on any
			// instance applies to all drawing code.
			set
			{
				_landscape = value;
				Drawing.DrawBase.Landscape = _landscape;
			}
		}

		public bool IsDarkMode { get; set; }

		/// <summary>
		/// Holds no state of its own and forwards directly to the logger singleton's IsAvailable
		/// flag.
		/// </summary>
		public bool EnableLog
		{
			get { return Logger.getInstance().IsAvailable; }
			set { Logger.getInstance().IsAvailable = value; }
		}
		/// <summary>
		/// The private setter does nothing; the value always comes from the logger.
		/// </summary>
		public string LogEntries
		{
			get { return Logger.getInstance().LogEntries; }
			private set
			{}
		}

		/// <summary>
		/// CreatePages raises OnStartCreatePages before clearing the pages. It raises
		/// OnStatusCreatePages once per block, before processing it, with the count of blocks
		/// already handled and the total. OnEndCreatePages comes last, after any demo text.
		/// </summary>
		internal event EventHandler<CreatePagesEventsArgs> OnStatusCreatePages;
		internal event EventHandler OnStartCreatePages;
		internal event EventHandler OnEndCreatePages;

		/// <summary>
		/// CreatePages checks this flag at the top of each block iteration, so setting it stops
		/// layout before the next block and leaves the pages built so far. CreatePages never resets
		/// it.
		/// </summary>
		public bool CancelProcessing { get; set; } = false;

		public bool ShowRefreshInfoDlg { get; set; }
		
		#endregion

		#region Public Methods

		#region Constructor
		public PrintDirector()
		{
			IsDemo = false;

			// Each constructed instance adds its own handler to the global exception events.
			Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);

			// SetUnhandledExceptionMode throws InvalidOperationException once a window exists on
			// the thread. The empty catch lets construction continue in that case.
			try
			{
				Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			}
			catch (Exception) { }

			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

			// Assigning through the property also resets the static DrawBase.Landscape to
			// portrait.
			Landscape = false;

			// Set here so that a later DesignFilename assignment passes the large-font state to
			// Designs.Load.
			LargeFonts = LargeFontsChecker.getInstance().check4LargeFonts().isLargeFonts;
			_instance = this;
		}
		#endregion
		//---------------------------------------------------------------------------------
		public static PrintDirector getInstance()
		{
			// Returns null until a PrintDirector has been constructed.
			return _instance;
		}

		/// <summary>
		/// Shows a message box only when the exception carries a stack trace. The title includes
		/// the executing assembly's version.
		/// </summary>
		void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			Exception ex = e.Exception;
			string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			if (ex != null && ex.StackTrace != null)
				MessageBox.Show(e.Exception.Message + "\n\n" + e.Exception.StackTrace, "Fehler in MibelixPrint! " + version);
		}

		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// ExceptionObject need not be an Exception; in that case the cast yields null and
			// nothing is shown.
			Exception ex = e.ExceptionObject as Exception;
			string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); 
			if (ex != null)
				MessageBox.Show(ex.Message + "\n\n" + ex.StackTrace, "Fehler in MibelixPrint! " + version);
		}

		private bool m_ShowTreeview = true;
		public bool ShowTreeview
		{
			get {	return m_ShowTreeview;	}
			set {	m_ShowTreeview = value;	}
		}
		public bool IsDemo { get; set; }
		public bool IsPdfWithoutEncryption { get; set; }
		public bool FooterImageOnlyOnFirstPage { get; set; }
		public bool HasCoverPage { get; set; }
		public string DocumentName { get; set; }
		public string SettingsFilename { get; set; }
		public string EmailDirectory { get; set; }

		internal bool LargeFonts { get; set; }

		public string DesignFilename
		{
			// The getter reads the static Designs state, not a field of this instance.
			get { return Mibelix.Banco.Print.Design.Designs.Filename; }
			set
			{
				Mibelix.Banco.Print.Design.Designs.Load(value, LargeFonts);
				m_DefaultHeader = new Drawing.Header();
				m_DefaultFooter = new Drawing.Footer();
			}
		}

		/// <summary>
		/// The reference never changes, but CreatePages clears and refills its contents on every
		/// run.
		/// </summary>
		private readonly DrawPageCollection m_Pages = new DrawPageCollection();
		public DrawPageCollection Pages
		{
			get	{	return m_Pages;	}
		}
		public Drawing.DrawPage NewPage()
		{
			int number;
			// number is the 1-based position of the new page in Pages. pagenumber is the number to
			// print, one lower when a cover page exists. With HasCoverPage, the first page gets
			// 1/0 and the third gets 3/2.
			number = Pages.Count + 1;
			int pagenumber;
			pagenumber = number;
			if (HasCoverPage) pagenumber--;
			Drawing.DrawPage page = new Drawing.DrawPage(this, number, pagenumber);
			Pages.Add(page);
			return page;
		}

		/// <summary>
		/// Keyed by block.Id. Dictionary.Add throws ArgumentException for an Id already present, so
		/// NewBlock cannot register two blocks with the same Id.
		/// </summary>
		internal Dictionary<string, Block> _blocks = new Dictionary<string, Block>();
		public Block NewBlock(string name, string id)
		{
			Block block = new Block(name, id);
			_blocks.Add(block.Id, block);
			return block;
		}

		// Liefert die zur Zeit (am Ende) letzte "aktive" Seite !!!
		public Drawing.DrawPage LastPage
		{
			// CreatePages reads this after drawing a table, so layout continues on whichever page
			// is last at that point.
			get { return m_Pages.LastPage; }
		}

		public Drawing.Header DefaultHeader
		{
			get { return m_DefaultHeader; }
		}

		public Drawing.Footer DefaultFooter
		{
			get { return m_DefaultFooter; }
		}

		public Drawing.Table CreateTable(int ttype)
		{
			// The style is looked up by name "table" plus the number, for example ttype 3 gives
			// "table3".
			Drawing.Table t = new Drawing.Table();
			Mibelix.Banco.Print.PrintDirector.SetTableStyle(t, ttype);
			return t;
		}
		public Drawing.Table CreateImageTable(int ttype)
		{
			Drawing.Table t = new Drawing.Table();
			Mibelix.Banco.Print.PrintDirector.SetImageTableStyle(t, ttype);
			return t;
		}
		/// <summary>
		/// Copies the style's colours, padding, spacing and border width onto the table. It also
		/// keeps the style itself in _style, which CreatePages later reads for the image row
		/// height.
		/// </summary>
		internal static void SetTableStyle(Drawing.Table table, int ttype)
		{
			Style style = Designs.DefaultDesign.GetStyle("table"+ttype.ToString());
			table._style = style;
			table.m_BackColor = style.Backcolor;
			table.m_BorderColor = style.Bordercolor;
			table.CellPadding = style.CellPadding;
			table.CellSpacing = style.CellSpacing;
			table.BorderWidth = style.BorderWidth;
			table.AlternateColor = style.Alternatecolor;
		}
		/// <summary>
		/// Same as SetTableStyle but uses the "imagetable" style name and also copies
		/// MaxImageHeight, which CreatePages uses to cap image row heights.
		/// </summary>
		internal static void SetImageTableStyle(Drawing.Table table, int ttype)
		{
			Style style = Designs.DefaultDesign.GetStyle("imagetable" + ttype.ToString());
			table._style = style;
			table.m_BackColor = style.Backcolor;
			table.m_BorderColor = style.Bordercolor;
			table.CellPadding = style.CellPadding;
			table.CellSpacing = style.CellSpacing;
			table.BorderWidth = style.BorderWidth;
			table.AlternateColor = style.Alternatecolor;
			table.MaxImageHeight = style.MaxImageHeight;
		}

		//-------------------------------------------------------------------------------------
		private static MeasureArgs MeasureObject(Objects.BlockObject blockobj, Drawing.DrawPage curPage)
		{
			// Returns the height an object would need without placing it. Spacers use their style
			// height, headers and text are measured by the page, and tables go through DrawTable
			// with false, the same call CreatePages uses to measure image tables before drawing
			// them. Page breaks, images and any other type measure 0.
			if (blockobj is Objects.SpacerObject)
			{
                Objects.SpacerObject spacer = blockobj as Objects.SpacerObject;
				Style style = curPage.Design.GetStyle("spacer" + spacer.Style.ToString());
				return new MeasureArgs(style.Height);
            }
			else if (blockobj is Objects.HeaderObject)
            {
                Objects.HeaderObject headerobj = blockobj as Objects.HeaderObject;
				return new MeasureArgs(curPage.MeasureHeader(headerobj));
			}
			else if (blockobj is Objects.TextObject)
            {
                Objects.TextObject textobj = blockobj as Objects.TextObject;
				return new MeasureArgs(curPage.MeasureText(textobj));
			}
			else if (blockobj is Objects.TableObject)
            {
                Objects.TableObject tableobj = blockobj as Objects.TableObject;
				return curPage.DrawTable(0,0, tableobj._table, false);
			}
			else
				return new MeasureArgs(0);
		}

		/// <summary>
		/// Rebuilds all pages from the blocks. offset is the vertical position on curPage. Objects
		/// in a region are measured as a group by Id and moved to a new page together. Free objects
		/// are checked one by one against the remaining space, and over-tall text is split across
		/// pages.
		/// </summary>
		internal void CreatePages()
		{
			if (OnStartCreatePages != null)
				OnStartCreatePages(this, new EventArgs());

			// Id of the region group last measured, so the group's later members skip measurement
			// and stay with the first.
			String CurrentBlockId = null;
			Pages.Clear();
			int requiredHeight = 0;
			int offset = 0;
			// Created before the loop, so Pages holds at least one page even when there are no
			// blocks.
			Drawing.DrawPage curPage = NewPage();

			int len = _blocks.Count;
			int count = 0;
			// Snapshot of the keys, indexed by j; the loop bound reads _blocks.Count.
			string[] keys = new string[_blocks.Count];
			_blocks.Keys.CopyTo(keys, 0);

			for (int j = 0; j < _blocks.Count; j++)
			{
				if (CancelProcessing)
				{
					break;
				}

				Block curBlock = _blocks[keys[j]];

				if (OnStatusCreatePages != null)
				{
					OnStatusCreatePages(this, new CreatePagesEventsArgs(count, len));
				}

				count++;

				// Invisible blocks are skipped entirely and their StartPage is left unchanged.
				if (curBlock.Visible)
					{
					// An empty block still records the page it would have started on.
					if (curBlock.blockObjects.Count == 0)
						curBlock.StartPage = Pages.Count;
					for (int i = 0; i < curBlock.blockObjects.Count; i++)
					{

						// Pages.Count is the number of curPage, because curPage is always the last
						// page. StartPage is corrected if the first object is moved to a new page.
						if (i == 0)
							curBlock.StartPage = Pages.Count;
						Objects.BlockObject obj = curBlock.blockObjects[i];

						// Sums the heights of every later object in this block that shares the Id,
						// even if other objects lie between them. For example, with offset 700,
						// members of 120 and 80 and a DrawBounds height of 850, 700 + 200 > 850,
						// so the group starts on a new page at offset 0.
						if (obj.IsInRegion && obj.Id != CurrentBlockId)
						{
							requiredHeight = 0;
							CurrentBlockId = obj.Id;
							for (int k = i; k < curBlock.blockObjects.Count; k++)
							{
								if (curBlock.blockObjects[k].Id == CurrentBlockId)
									requiredHeight += MeasureObject(curBlock.blockObjects[k], curPage).Height;
							}

							if (offset + requiredHeight > curPage.DrawBounds.Height)
							{
								curPage = NewPage();
								if (i == 0)
									curBlock.StartPage = Pages.Count;
								offset = 0;
							}
						}
						else
						{
							if (!obj.IsInRegion) //den freien Text verteilen 
								{
								// Free objects are judged by MinHeight, whereas region groups use
								// Height.
								requiredHeight = MeasureObject(obj, curPage).MinHeight;

								if (requiredHeight > curPage.DrawBounds.Height)
								{
									if (obj is Objects.TextObject)
									{
										Objects.TextObject textObject = (Objects.TextObject)obj;
										// The text is cut to what fits one page height, and the
										// remainder is inserted as a new text object right after
										// this one in the same block, so it is laid out next in this
										// loop because the loop bound reads Count afresh.
										StringHelper.StringResults stringResults = new StringHelper().makeFittingString(curPage, textObject, curPage.DrawBounds.Height);
										textObject.Text = stringResults.content;
										// Re-measured so the fit check below uses only the part
										// kept on this page.
										requiredHeight = MeasureObject(textObject, curPage).MinHeight;
										// The continuation keeps the original style and holds the
										// text that did not fit.
										textObject = new Objects.TextObject(textObject.Style, stringResults.remaining);
										// The remainder goes right after this object, so any
										// objects that followed the long text are placed after its
										// continuation.
										curBlock.blockObjects.Insert(i + 1, textObject);
									}
								}
							}
						}

						// Region objects skip this because their group was already checked. An
						// object that fits on no page, other than split text, simply starts on a
						// fresh page. For example, offset 600 with a required height of 300 on an
						// 850 page gives 900 > 850, so a new page is opened.
						if (!obj.IsInRegion)
							if (offset +  requiredHeight > curPage.DrawBounds.Height)
							{
								curPage = NewPage();
								if (i == 0)
									curBlock.StartPage = Pages.Count;
								offset = 0;
							}
						
						
						
						if (obj is Objects.PageBreakObject)
						{
							// A break only opens a page when the current page already has
							// something drawn, so a break at the top of a page or two breaks in a
							// row add no empty page.
							if (curPage.drawObjects.Count > 0)
							{
								curPage = NewPage();
								offset = 0;
							}
						}
						else if (obj is Objects.SpacerObject)
						{
							Objects.SpacerObject spacer = obj as Objects.SpacerObject;
							Style style = curPage.Design.GetStyle("spacer"+spacer.Style.ToString());
							// Advances the position by the style height without drawing anything.
							offset += style.Height;
						}
						else if (obj is Objects.HeaderObject)
						{
							Objects.HeaderObject headerobj = obj as Objects.HeaderObject;
							// DrawHeader and DrawText return the height used, which is added to
							// the position.
							offset += curPage.DrawHeader(offset, headerobj);
						}
							else if (obj is Objects.TextObject)
						{
							Objects.TextObject textobj = obj as Objects.TextObject;
							offset += curPage.DrawText(offset, textobj);
						}
							else if (obj is Objects.TableObject)
						{
							Objects.TableObject tableobj = obj as Objects.TableObject;
							// The returned Height is the end position on the page where the table
							// finished, not an increment, so it replaces offset. curPage then
							// moves to the last page.
							int newOffset = curPage.DrawTable(0, offset, tableobj._table).Height;
							curPage = LastPage;
							offset = newOffset;
						}
						else if (obj is Objects.ImageObject)
						{
							Objects.ImageObject image = obj as Objects.ImageObject;
							// Pictures are laid out in pairs, one small two-column table per pair
							// with an image row and a caption row. Five enabled pictures give k =
							// 0, 2, 4: three tables, the last with only its left cell filled.
							int count2 = image.Pictures.CountEnabled;
							Pictures pics = image.EnabledPictures;
							if (count2 > 0)
							{
								for (int k = 0; k < count2; k+=2)
								{
									// Für jeweils 2 Bilder mit Überschrift eine kleine Tabelle malen
									Table tableImage = CreateImageTable(image.Style);
									tableImage.AutoRowHeight = false;
									tableImage.Header = false;
									tableImage.AutoPageBreak = false;
									// Each column takes half the margin width.
									tableImage.Columns.Add("col1", "col1", curPage.MarginBounds.Width / 2, eHorizontalAlignment.Center, eVerticalAlignment.Center);
									tableImage.Columns.Add("col2", "col2", curPage.MarginBounds.Width / 2, eHorizontalAlignment.Center, eVerticalAlignment.Center);

									TableRow row = tableImage.Rows.Add();
										
									// Row-Height wird vom höchsten Bild bestimmt
									int maxHeight = 0;
									for (int l = 0; l < 2; l++)
									{
										if (k + l < count2)
										{
											if (pics[k + l].Image.Height > maxHeight)
												maxHeight = pics[k + l].Image.Height;
										}
									}
									// The row height is the style height if nonzero. Otherwise it
									// is the tallest image of the pair capped at MaxImageHeight.
									// Heights 500 and 300 with a cap of 400 give 400.
									if (maxHeight > tableImage.MaxImageHeight)
										maxHeight = tableImage.MaxImageHeight;
									if (tableImage._style.Height != 0)
										row.Height = tableImage._style.Height;
									else
										row.Height = maxHeight;
									for (int l = 0; l < 2; l++)
									{
										if (k + l < count2)
										{
											row.Cells[l].TableCellType = TableCellType.Image;
											row.Cells[l].SetImage(pics[k+l].GetImage());
										}
									}
									row = tableImage.Rows.Add();
									// The caption row sizes itself to its text.
									row.AutoRowHeight = true;
									for (int l = 0; l < 2; l++)
									{
										if (k + l < count2)
											row.Cells[l].Text = pics[k + l].Text;
									}

									// Measures first; if the table does not fit in the space left,
									// it opens a new page before drawing for real.
									int height = curPage.DrawTable(0, 0, tableImage, false).Height;
									if (curPage.DrawBounds.Height - offset < height)
									{
										curPage = NewPage();
										offset = 0;
									}
									int newOffset = curPage.DrawTable(0, offset, tableImage).Height;
									curPage = LastPage;
									offset = newOffset;
								}
							}
						}

					}//for BlockObjects
				}//if curBlock.Visible

			}

			if (IsDemo)
			{
				// Runs after layout so every final page gets the demo text. Pages.Item is 1-based,
				// hence p+1.
				for (int p = 0; p < Pages.Count; p++)
					Pages.Item(p+1).DrawDemoText(new Objects.DemoTextObject());
			}

			if (OnEndCreatePages != null)
				OnEndCreatePages(this, new EventArgs());
		}

		public void doBlindOutput(eBlindOutput type, string xmlData, string xmlStyles)
		{
			// Both strings are parsed first, and LoadXml throws XmlException on malformed input. A
			// type not matched below parses the XML and adds nothing. eEsisTPlan behaves like
			// eEsis plus a trailing page break.
			XmlDocument docData = new XmlDocument();
			docData.LoadXml(xmlData);
			XmlDocument docStyles = new XmlDocument();
			docStyles.LoadXml(xmlStyles);

			switch (type)
			{
				case eBlindOutput.eProtocol:
					doOutProtokoll(docData, docStyles);
					break;
				case eBlindOutput.eEsis:
				case eBlindOutput.eEsisTPlan:
					doOutEsis(docData, docStyles, type == eBlindOutput.eEsisTPlan);
					break;
			}
		}

		private void doOutProtokoll(XmlDocument doc, XmlDocument docStyles)
		{
			// Each style number must be present in the styles XML. SelectSingleNode returns null
			// for a missing element, so reading InnerText then throws.
			int styleSpacer = int.Parse(docStyles.SelectSingleNode("//spacer").InnerText);
			int styleH1 = int.Parse(docStyles.SelectSingleNode("//h1").InnerText);
			int styleH2 = int.Parse(docStyles.SelectSingleNode("//h2").InnerText);
			int styleH3 = int.Parse(docStyles.SelectSingleNode("//h3").InnerText);
			int styleText = int.Parse(docStyles.SelectSingleNode("//text").InnerText);
			string caption = doc.SelectSingleNode("//caption").InnerText;

			// Header
			Block blHeader = NewBlock(caption, "Überschrift");
			blHeader.AddHeader(styleH1, caption, "");

			//Details
			XmlNodeList entries = doc.SelectNodes("//entry");
			foreach (XmlNode entry in entries)
			{
				// Two spacers precede every entry, and headings get two more before their H2
				// header. Other entries become plain text.
				blHeader.AddSpacer(styleSpacer);
				blHeader.AddSpacer(styleSpacer);

				bool isHeading = bool.Parse(entry.SelectSingleNode(".//is_heading").InnerText);
				if (isHeading)
				{
					blHeader.AddSpacer(styleSpacer);
					blHeader.AddSpacer(styleSpacer);
					blHeader.AddHeader(styleH2, (entry.SelectSingleNode(".//text").InnerText), "");
				}
				else
				{
					blHeader.AddText(styleText, (entry.SelectSingleNode(".//text").InnerText));
				}
			}
		}

		private void doOutEsis(XmlDocument doc, XmlDocument docStyles, bool pageBreak)
		{
			// Builds one block holding a two-column table filled from sections PUNKT0 to PUNKT15.
			// At PUNKT7 sub-block 2, the table so far is closed, the repayment plan table is
			// added, and a fresh table continues.
			int styleSpacer = int.Parse(docStyles.SelectSingleNode("//spacer").InnerText);
			int styleH1 = int.Parse(docStyles.SelectSingleNode("//h1").InnerText);
			int styleTbl = int.Parse(docStyles.SelectSingleNode("//tbl").InnerText);
            int styleTblTplan = int.Parse(docStyles.SelectSingleNode("//tbl_tplan").InnerText);

			// CZ Version
			bool isCz = false;
			// The cz element is optional; without it, German captions are used.
			if (docStyles.SelectSingleNode("//cz") != null)
			{
				isCz = bool.Parse(docStyles.SelectSingleNode("//cz").InnerText);
			}

			// Tabelle vorbereiten
			Table tab = this.doInitEsisTable(styleTbl);

            //Block anlegen
            Block blESIS = NewBlock("Europ. standard. Merkblatt", "ESIS");
			blESIS.Visible = true;

            //Überschrift
            string caption = isCz? "Evropský standardizovaný informační přehled" : "EUROPÄISCHES STANDARDISIERTES MERKBLATT (ESIS-MERKBLATT)";
            blESIS.AddText(styleH1, caption);
            blESIS.AddSpacer(styleSpacer);

			//Währung holen
			string currency = "EUR";
			// The currency defaults to "EUR" when ZUSATZ/WAEHRUNG is absent.
			if (doc.SelectSingleNode("//ZUSATZ/WAEHRUNG") != null)
			{
				currency = doc.SelectSingleNode("//ZUSATZ/WAEHRUNG").InnerText;
			}

			//Details
			for (int i = 0; i < 16; i++)
			{
				bool bHaveHeader = true;
				string blockname = "PUNKT" + i.ToString();
				XmlNode block = doc.SelectSingleNode("//" + blockname);

				// Header
				string blockheader = null;
				if (doc.SelectSingleNode("//" + blockname + "/HEADER") != null)
				{
					blockheader = doc.SelectSingleNode("//" + blockname + "/HEADER").InnerText;
				}

				// A section with a missing or empty HEADER is skipped entirely, including its
				// sub-blocks.
				bHaveHeader = (!String.IsNullOrEmpty(blockheader));

				if (bHaveHeader)
				{
					TableRow blockheaderRow = tab.Rows.Add();
					blockheaderRow.Cells[0].Text = blockheader;
					blockheaderRow.Cells[0].Font = eFont.Arial_9_Bold;
					blockheaderRow.Cells[0].Colspan = 2;
					// Highlights the header row just added, found by its index, the last row.
					tab.SetRowHighlight(tab.Rows.Count - 1, 1);

					//Spacer	
					blockheaderRow = tab.Rows.Add();
					blockheaderRow.Cells[0].Text = " ";
					string stBlocks = doc.SelectSingleNode("//" + blockname + "/ANZ_BLOCKS").InnerText;
					// An empty ANZ_BLOCKS means one sub-block; a missing element throws. Numbered
					// sub-blocks that do not exist are skipped.
					int iBlocks = String.IsNullOrEmpty(stBlocks) ? 1 : int.Parse(stBlocks);

					for (int p = 1; p <= iBlocks; p++)
					{
						string subblockname = "BLOCK" + p.ToString();
						XmlNode subblock = block.SelectSingleNode("./" + subblockname);
						if (subblock != null)
						{
							// Spalte
							int column = int.Parse(subblock.SelectSingleNode("./SPALTE").InnerText) - 1;

							// SubHeader
							string subheader = null;
							if (subblock.SelectSingleNode("./SUBHEADER") != null)
							{
								subheader = subblock.SelectSingleNode("./SUBHEADER").InnerText;
							}
							// This sub-block's own SUBHEADER and TEXT are not output; the
							// repayment plan takes its place.
							if ((i == 7) && (p == 2))
							{
								//TilgungsPlan
								blESIS.AddTable(tab);
								this.doOutEsisTplan(doc, styleTblTplan, blESIS, currency, isCz);

								tab = this.doInitEsisTable(styleTbl);

								//Spacer		
								blockheaderRow = tab.Rows.Add();
								blockheaderRow.Cells[0].Text = " ";
							}
							else
							{
								if (!String.IsNullOrEmpty(subheader))
								{
									blockheaderRow = tab.Rows.Add();
									// In section 4, sub-blocks 5 and 9 put the subheader in the
									// right column in smaller bold. Other subheaders span both
									// columns.
									if ((i == 4) && ((p == 5) || (p == 9)))
									{
										blockheaderRow.Cells[1].Text = subheader;
										blockheaderRow.Cells[1].Font = eFont.Arial_8_Bold;
									}
									else
									{
										blockheaderRow.Cells[0].Text = subheader;
										blockheaderRow.Cells[0].Font = eFont.Arial_9_Bold;
										blockheaderRow.Cells[0].Colspan = 2;
									}

									if ((i == 11) && (p == 2))
									{
										blockheaderRow.Cells[0].HorizontalAlignment = eHorizontalAlignment.Center;
									}
									//Spacer		
									blockheaderRow = tab.Rows.Add();
									blockheaderRow.Cells[0].Text = " ";
								}

								string text = subblock.SelectSingleNode("./TEXT").InnerText;
								if (!String.IsNullOrEmpty(text))
								{
									// Each line of TEXT becomes its own row in the chosen column.
									string[] lines = text.Split('\n');
									foreach (string line in lines)
									{
										blockheaderRow = tab.Rows.Add();
										blockheaderRow.Cells[column].Text = line;
										//Falls einspaltig dann über zwei Zellen verbreiten
										if (column == 0)
										{
											blockheaderRow.Cells[0].Colspan = 2;
										}
									}
								}

								//Spacer		
								if (!String.IsNullOrEmpty(subheader) || !String.IsNullOrEmpty(text))
								{
									blockheaderRow = tab.Rows.Add();
									blockheaderRow.Cells[0].Text = " ";
								}
							}
						}
					}
				}
			}

			// Adds the last open table, which is the one started after the repayment plan if that
			// point was reached.
			blESIS.AddTable(tab);
			if (pageBreak)
			{
				blESIS.AddPageBreak();
			}
		}

		private Table doInitEsisTable(int styleTbl)
		{
			// Tabelle vorbereiten
			Table tab = CreateTable(styleTbl);
			// The table may break across pages and has no header row.
			tab.AutoPageBreak = true;
			tab.HeaderOnAllPages = false;
			tab.AutoRowHeight = true;
			tab.Header = false;
			int titlecolwidth = 150;
			tab.Columns.Add("1", "", titlecolwidth, eHorizontalAlignment.Left, eVerticalAlignment.Top);
			// The first column is 150 wide and the second takes the remaining page width.
			tab.Columns.Add("2", "", Drawing.DrawBase.PageWidth - titlecolwidth, eHorizontalAlignment.Left, eVerticalAlignment.Top);
			return tab;
		}

		private void doOutEsisTplan(XmlDocument doc, int styleTblTplan, Block bl, String currency, bool isCz)
		{
			//Tabelle vorbereiten
			Table tt = CreateTable(styleTblTplan);
			tt.AutoPageBreak = true;
			// The header row is repeated on every page the plan spans.
			tt.HeaderOnAllPages = true;
			tt.AutoRowHeight = true;
			tt.Header = true;
			// The title column is a sixth of the page width, the last column is 300, and the four
			// middle columns share the rest. With PageWidth 1800 this gives 300, then (1800 - 300
			// - 300) / 4 = 300 each; integer division drops any remainder.
			int colRatTitle = Drawing.DrawBase.PageWidth / 6;
			int colRat = 300;
			int colT = (Drawing.DrawBase.PageWidth - colRatTitle - colRat) / 4;
			tt.Columns.Add("1", !isCz ? "Rückzahlungsplan" : "Rozvrh splátek", colRatTitle, eHorizontalAlignment.Center, eVerticalAlignment.Top);
			tt.Columns.Add("2", (!isCz ? "Ratenhöhe\n" : "Výše splátky\n") + currency, colT, eHorizontalAlignment.Center, eVerticalAlignment.Top);
			tt.Columns.Add("3", (!isCz ? "Pro Rate zu zahlende Zinsen\n" : "z toho výše úroku\n") + currency, colT, eHorizontalAlignment.Center, eVerticalAlignment.Top);
			tt.Columns.Add("4", (!isCz ? "Pro Rate zurückgezahltes Kapital " : "z toho výše jistiny ") + currency, colT, eHorizontalAlignment.Center, eVerticalAlignment.Top);
			tt.Columns.Add("5", (!isCz ? "Sonstige in der Rate enthaltenen Kosten " : "ostatní náklady zahrnuté ve splátkách ") + currency, colT, eHorizontalAlignment.Center, eVerticalAlignment.Top);
			tt.Columns.Add("6", (!isCz ? "Nach dieser Ratenzahlung noch zurückzuzahlendes Kapital " : "zbývající nesplacená část jistiny ") + currency, colRat, eHorizontalAlignment.Center, eVerticalAlignment.Top);

			// TILGUNGSPLAN must be a direct child of the root element; if it is absent, tplan is
			// null and the next line throws.
			XmlNode tplan = doc.DocumentElement.SelectSingleNode("./TILGUNGSPLAN");
			//work around for programitically generated tilgungsplan
			int anzBewegungen = 100;
			if (tplan.SelectSingleNode("./INFO/ANZAHLBEWEGUNGEN") != null)
            {
				anzBewegungen = int.Parse(tplan.SelectSingleNode("./INFO/ANZAHLBEWEGUNGEN").InnerText);
			}
			// Checks BEWEGUNG1 to BEWEGUNGn in order and skips any number that is missing.
			for (int l = 1; l < anzBewegungen + 1; l++)
            {
				XmlNode bewegungNode = tplan.SelectSingleNode("./BEWEGUNG" + l.ToString());
				if (bewegungNode != null)
                {
                    //Row
                    TableRow row = tt.Rows.Add();
					// Each child that is present fills its column; absent children leave the cell
					// empty.
					if (bewegungNode.SelectSingleNode("./DATUM") != null)
                    {
						row.Cells[0].Text = bewegungNode.SelectSingleNode("./DATUM").InnerText;
					}
					if (bewegungNode.SelectSingleNode("./BETRAG") != null)
                    {
						row.Cells[1].Text = bewegungNode.SelectSingleNode("./BETRAG").InnerText;
                    }
					if (bewegungNode.SelectSingleNode("./ZINSANTEIL") != null)
                    {
						row.Cells[2].Text = bewegungNode.SelectSingleNode("./ZINSANTEIL").InnerText;
					}
					if (bewegungNode.SelectSingleNode("./TILGUNGSANTEIL") != null)
                    {
						row.Cells[3].Text = bewegungNode.SelectSingleNode("./TILGUNGSANTEIL").InnerText;
					}
					if (bewegungNode.SelectSingleNode("./GEBUEHRENANTEIL") != null)
                    {
						row.Cells[4].Text = bewegungNode.SelectSingleNode("./GEBUEHRENANTEIL").InnerText;
					}
					if (bewegungNode.SelectSingleNode("./KONTOSTAND") != null)
                    {
						row.Cells[5].Text = bewegungNode.SelectSingleNode("./KONTOSTAND").InnerText;
					}

                    //number formatting for all cells in row
                    for (int k = 1; k < row.Cells.Count; k++)
                    {
                        // Every column after the first is right-aligned; the first keeps the
                        // centered alignment from its column definition.
                        row.Cells[k].HorizontalAlignment = eHorizontalAlignment.Right;
                    }

					//AUSGABEART
					if (bewegungNode.SelectSingleNode("./AUSGABEART") != null)
                    {
						//Kursiv
						if (bewegungNode.SelectSingleNode("./AUSGABEART").InnerText.ToLower().Equals("kursiv"))
                        {
							tt.SetRowFont(tt.Rows.Count-1, eFont.Arial_8_Italic);
                        }
                    }
                }
            }
			bl.AddTable(tt);
        }

		#region Dispose
		/// <summary>
		/// Releases the header and footer images of every page, then the pictures, table images and
		/// cell images held by block objects, and then forces a collection. Pages is indexed from
		/// 1. Any exception is caught and discarded, which also skips all remaining disposals.
		/// </summary>
		public void doDispose()
        {
            try
            {
                for (int i = 1; i < Pages.Count + 1; i++)
                {
                    Drawing.DrawPage page = Pages.Item(i);
                    Drawing.Header header = page.Header;
                    if (header != null && header.myPic != null)
						header.myPic.GetImage().Dispose();

                    Drawing.Footer footer = page.Footer;
                    if (footer != null && footer.myPic != null)
						footer.myPic.GetImage().Dispose();
                }

                foreach(Block b in _blocks.Values)
                {
                    for (int i = 0; i < b.blockObjects.Count; i++)
                    {
                        if (b.blockObjects[i] is Objects.ImageObject)
                        {
                            Objects.ImageObject im = (Objects.ImageObject)(b.blockObjects[i]);
                            for (int j = 0; j<im.Pictures.Count;j++)
                            {
                                im.Pictures[j].Image.Dispose();
                                // Only ImageObject pictures are cleared after disposal; table and
                                // cell images keep their references.
                                im.Pictures[j].Image = null;
                            }
                            
                            
                        } else if (b.blockObjects[i] is Objects.TableObject) {
                            Objects.TableObject tb = (Objects.TableObject)(b.blockObjects[i]);
                            if (tb._table.GetImage()!=null)
                            {
                                tb._table.GetImage().Dispose();
                            }
                            for (int j = 0; j < tb._table.Rows.Count; j++)
                            {
                                for (int k = 0; k < tb._table.Rows[j].Cells.Count; k++)
                                {
                                    TableCell tc = tb._table.Rows[j].Cells[k];
                                    if (tc.GetImage()!=null)
                                    {
                                        tc.GetImage().Dispose();
                                    }
                                }
                                
                            }
                        }
                    }
                }
                
                GC.Collect();
            }
            catch (Exception)
            {
            }
        }
		#endregion


		#endregion
	}
	#endregion

	/// <summary>
	/// A print document whose PrinterSettings are always a PrinterSettingsEx. The hiding property
	/// casts the base value, so it relies on the base settings staying of that type.
	/// </summary>
	internal class PrintDocumentEx : System.Drawing.Printing.PrintDocument
	{
		#region Public Methodes
		internal new PrinterSettingsEx PrinterSettings
		{
			get	{ return (PrinterSettingsEx)base.PrinterSettings; }
			set { base.PrinterSettings = value; }
		}

		internal PrintDocumentEx()
		{
			base.PrinterSettings = new PrinterSettingsEx();
			// Page settings are built from the extended settings installed on the line above.
			DefaultPageSettings = new System.Drawing.Printing.PageSettings(base.PrinterSettings);
		}

		#endregion
	}

	/// <summary>
	/// Extends printer settings with the output destination, page selection, target file names,
	/// page number, image format and an iTextSharp PDF content byte. The class only stores these
	/// values and reads none of them itself.
	/// </summary>
	internal class PrinterSettingsEx : System.Drawing.Printing.PrinterSettings
	{
		private ePrintDestination m_PrintTo;
		private PageRange m_PageRange = new PageRange();
		private String m_SomePages;
		private String m_PrintFile;
		private int m_Pagenumber;
		/// <summary>
		/// Non-generic list, so its elements are typed as object.
		/// </summary>
		private System.Collections.ArrayList m_PrintFiles = new System.Collections.ArrayList();
		private System.Drawing.Imaging.ImageFormat m_ImageFormat;
		internal iTextSharp.text.pdf.PdfContentByte m_PdfContentByte;

		#region Public Methodesn

		public ePrintDestination PrintTo
		{
			get { return m_PrintTo; }
			set { m_PrintTo = value; }
		}
		internal PageRange PageRange
		{
			get { return m_PageRange; }
			set { m_PageRange = value; }
		}
		public String SomePages
		{
			get { return m_SomePages; }
			set { m_SomePages = value; }
		}
		public String PrintFile
		{
			get { return m_PrintFile; }
			set { m_PrintFile = value; }
		}
		public int Pagenumber
		{
			get	{ return m_Pagenumber; }
			set { m_Pagenumber = value;	}
		}
		public System.Collections.ArrayList PrintFiles
		{
			get { return m_PrintFiles; }
			set	{ m_PrintFiles = value;	}
		}
		internal iTextSharp.text.pdf.PdfContentByte PdfContentByte
		{
			get	{ return m_PdfContentByte; }
			set { m_PdfContentByte = value; }
		}
		internal System.Drawing.Imaging.ImageFormat Imageformat
		{
			get { return m_ImageFormat; }
			set { m_ImageFormat = value; }
		}
		#endregion
	}

    /// <summary>
    /// A mutable width/height pair. The constructor takes width first, then height.
    /// </summary>
    [Serializable]
	public class MibelixSize
	{
		int m_Height;
		int m_Width;

		public MibelixSize(int width, int heigth)
		{
			m_Width = width;
			m_Height = heigth;
		}

		public int Height
		{
			get { return m_Height; }
			set { m_Height = value; }
		}

		public int Width
		{
			get { return m_Width; }
			set { m_Width = value; }
		}
	}
}
