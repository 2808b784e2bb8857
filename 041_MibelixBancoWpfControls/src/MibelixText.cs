/*
 * Provides a WPF input field made of a TextBox with title labels, an optional side button, an
 * autocomplete popup (popUp/lstPopup) and a calculator popup (popRechner). The Modus value sets
 * the layout in SetModus, decides which characters PreviewKeyDown and PreviewTextInput let
 * through, and decides what the side button opens. Each key press sets mbDoAutoComp. The
 * TextChanged that follows then runs DoAutoComplete, which queries the database through
 * FindAndOpenRS, fills lstPopup with Entry items and completes the text behind a selection.
 * Picking an entry with Return or the mouse goes through SelectEntry, which writes the text and
 * raises EntrySelected. DataSource must be set before any autocomplete, BLZ lookup or text-module
 * action reaches the database.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Parser;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Option;


namespace Mibelix.Banco.WpfControls
{
	/// <summary>
	/// Interaction logic for MibelixText.xaml
	/// </summary>
	public partial class MibelixText : UserControl
	{
		/// <summary>
		/// FocusHandled is passed by ref so a handler can report that it dealt with focus. For the
		/// Return key this keeps txtBox_PreviewKeyDown from raising PreKeyDown afterwards.
		/// </summary>
		public delegate void  EntrySelectedEventHandler(object sender, Entry e, ref bool FocusHandled);
		public delegate void  PreKeyDownEventHandler(object sender, KeyEventArgs e);
		/// <summary>
		/// Receives the string that the calculator's SkontoAbzug event delivers;
		/// Rechner_SkontoAbzug forwards it unchanged.
		/// </summary>
		public delegate void  SkontoEventHandler(string skonto);

		/// <summary>
		/// Kind of input the field holds. SetModus uses it for layout, the preview handlers use it
		/// to filter characters, and Image_MouseUp uses it to choose between calculator, context
		/// menu and ButtonClick.
		/// </summary>
		public enum eModus
		{
			Normal = 0,
			Vwz = 1,
			Betrag = 2,
			TextSchl = 3,
			Blz = 4,
			Bic = 5,
			Referenz = 6,
			Konto = 7,
			Iban = 8,
			Kategorie = 9,
			Notiz = 10,
		}

		/// <summary>
		/// Connection handed to every RecordSet this control opens. Only the 8-digit BLZ lookup in
		/// txtBox_TextChanged checks it for null.
		/// </summary>
		private Mibelix.Banco.Db.Connection mDataSource;
		eModus mModus = eModus.Normal;
		eAutoCompleteModus mAutoComplete = eAutoCompleteModus.None;
		bool mAutoSize = false;
		/// <summary>
		/// Created on the first Kat autocomplete in DoAutoComplete, then reused for later searches.
		/// </summary>
		MibelixKategorien mKats = null;
		/// <summary>
		/// Line count used for the Vwz layout and font sizing, for MaxLines, and for blocking
		/// Return once the text fills that many lines.
		/// </summary>
		int mLines = 1;
		/// <summary>
		/// Re-entrancy guard. txtBox_TextChanged sets it while it rewrites txtBox.Text, so the
		/// nested TextChanged skips its body. The Delete key also sets it, which makes the next
		/// TextChanged pass do nothing at all.
		/// </summary>
		bool mNoChangeEvent = false;
		bool mbLastschrift = false;
		/// <summary>
		/// Set for every key in txtBox_PreviewKeyDown and cleared after use in txtBox_TextChanged.
		/// Text changes with no key press before them therefore do not trigger autocomplete.
		/// </summary>
		bool mbDoAutoComp = false;
		/// <summary>
		/// When true, txtBox_LostFocus leaves an amount unformatted in Betrag mode.
		/// </summary>
		public bool ModusIsRechner { get; set; } = false;

		/// <summary>
		/// Text modules split from the tab-joined Daten value by GetTextbausteine; null when none
		/// are stored. Menu item Nr values index into this array, and mnuTextbaustein_Delete relies
		/// on that.
		/// </summary>
		string[] mTextbausteine = null;

        public MibelixText( )
		{
			this.InitializeComponent();
			if (mModus == eModus.Betrag && txtBox.MaxLength == 0) MaxLength = 16;
		}

		public event EventHandler ButtonClick; 
		public event TextChangedEventHandler TextChanged;
		public event EntrySelectedEventHandler EntrySelected;
		public event PreKeyDownEventHandler PreKeyDown;
		public event SkontoEventHandler SkontoAbzug;

		/// <summary>
		/// Chooses the table FindAndOpenRS searches and the field SelectEntry copies; None turns
		/// the popup off. Setting Modus to Kategorie forces this to Kat.
		/// </summary>
		public eAutoCompleteModus AutoComplete
		{
			get { return mAutoComplete; }
			set { mAutoComplete = value; }
		}

		//-------------------------------------------------------------------------------------
		public bool AutoSize
		{
			get { return mAutoSize; }
			set { mAutoSize = value; }
		}

		//-------------------------------------------------------------------------------------
		public string ButtonToolTip
		{
			get
			{ 
				// The ToolTip can hold any object, so its ToString is returned; with no tooltip
				// the result is an empty string.
				if (imgButton.ToolTip != null) return imgButton.ToolTip.ToString(); 
				else return "";
			}
			set { imgButton.ToolTip = value; }
		}
		//-------------------------------------------------------------------------------------
		public CharacterCasing CharacterCasing
		{
			get { return txtBox.CharacterCasing; }
			set { txtBox.CharacterCasing = value; }
		}
		//-------------------------------------------------------------------------------------
		public Mibelix.Banco.Db.Connection DataSource
		{
			get { return mDataSource;}
			set { mDataSource = value;}
		}

		//-------------------------------------------------------------------------------------
		public new Brush Foreground
		{
			get { return txtBox.Foreground; }
			set { txtBox.Foreground = value; }
		}
		//-------------------------------------------------------------------------------------
		public bool IsReadOnly
		{
			get { return txtBox.IsReadOnly; }
			set { txtBox.IsReadOnly = value; }
		}
		//-------------------------------------------------------------------------------------
		public bool Lastschrift
		{
			get { return mbLastschrift; }
			set 
			{ 
				mbLastschrift = value;
				if (value)
				{
					lnHor.Stroke = System.Windows.Media.Brushes.LightCoral;
					lnVer.Stroke = System.Windows.Media.Brushes.LightCoral;
					lnIBAN_1.Stroke = System.Windows.Media.Brushes.LightCoral;
					lnIBAN_2.Stroke = System.Windows.Media.Brushes.LightCoral;
					txtBox.BorderBrush = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, 255, 196, 196));
				}
				else
				{
					lnHor.Stroke = System.Windows.Media.Brushes.Orange;
					lnVer.Stroke = System.Windows.Media.Brushes.Orange;
					lnIBAN_1.Stroke = System.Windows.Media.Brushes.Orange;
					lnIBAN_2.Stroke = System.Windows.Media.Brushes.Orange;
					txtBox.BorderBrush = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, 255, 229, 193));
				}
			}
		}
		//-------------------------------------------------------------------------------------
		public int Lines
		{
			get { return mLines; }
			set 
			{
				mLines = value;
				SetModus();
			}
		}
		//-------------------------------------------------------------------------------------
		public int MaxLength
		{
			get { return txtBox.MaxLength; }
			set { txtBox.MaxLength = value; }
		}
		//-------------------------------------------------------------------------------------
		public eModus Modus
		{
			get { return mModus; }
			set 
			{ 
				mModus = value; 
				SetModus();
			}
		}
		//-------------------------------------------------------------------------------------
		private void SetModus()
		{
			if (mModus == eModus.Normal || mLines == 1 || mModus == eModus.Betrag || mModus == eModus.TextSchl || mModus == eModus.Kategorie)
			{ 
				txtBox.TextWrapping = TextWrapping.NoWrap;
				txtBox.AcceptsReturn = false;
			}
			else if (mModus == eModus.Vwz)
			{
				txtBox.TextWrapping = TextWrapping.Wrap;				
				txtBox.VerticalAlignment = VerticalAlignment.Stretch;
				txtBox.MaxLines = mLines;
				lblTitel.Content = "Verwendungszweck";
				txtBox.AcceptsReturn = true;
				imgButton.Visibility = Visibility.Collapsed;
				imgVwz.Visibility = Visibility.Visible;
			}
			if (mModus == eModus.Betrag)
			{
				imgButton.Visibility = Visibility.Collapsed;
				imgRechner.Visibility = Visibility.Visible;
			}
			if (mModus == eModus.Kategorie)
			{
				AutoComplete = eAutoCompleteModus.Kat;
			}

			// Shows one, two or three vertical guide lines for Blz, Konto and Iban.
			// UserControl_SizeChanged positions them.
			if (mModus == eModus.Blz)
			{
				lnIBAN_1.Visibility = Visibility.Visible;
				lnIBAN_2.Visibility = Visibility.Hidden;
				lnIBAN_3.Visibility = Visibility.Hidden;
			}
			else if (mModus == eModus.Konto)
			{
				lnIBAN_1.Visibility = Visibility.Visible;
				lnIBAN_2.Visibility = Visibility.Visible;
				lnIBAN_3.Visibility = Visibility.Hidden;
			}
			else if (mModus == eModus.Iban)
			{
				lnIBAN_1.Visibility = Visibility.Visible;
				lnIBAN_2.Visibility = Visibility.Visible;
				lnIBAN_3.Visibility = Visibility.Visible;
			}
			else
			{
				lnIBAN_1.Visibility = Visibility.Hidden;
				lnIBAN_2.Visibility = Visibility.Hidden;
				lnIBAN_3.Visibility = Visibility.Hidden;
			}
		}
		//-------------------------------------------------------------------------------------
		public bool Offline { get; set; }
		//-------------------------------------------------------------------------------------
		public bool RechnerIsOpen { get { return popRechner.IsOpen; } }
		//-------------------------------------------------------------------------------------
		public string Sequenz
		{
			get
			{
				if (txtBox.Text.Length == 4)
					return txtBox.Text;
				else if (txtBox.Text == "Erstmalig")
					return "FRST";
				else if (txtBox.Text == "Wiederkehrend")
					return "RCUR";
				else if (txtBox.Text == "Letztmalig")
					return "FNAL";
				else
					return "OOFF";
			}
			// Any unknown code, OOFF included, shows "Einmalig". That label is 8 characters long
			// and not one of the known labels, so the getter returns OOFF for it.
			set
			{
				if (value == "FRST")
					txtBox.Text = "Erstmalig";
				else if (value == "RCUR")
					txtBox.Text = "Wiederkehrend";
				else if (value == "FNAL")
					txtBox.Text = "Letztmalig";
				else
					txtBox.Text = "Einmalig";
			}
		}
		//-------------------------------------------------------------------------------------
		public bool ShowButton
		{
			get { return imgButton.Visibility == Visibility.Visible; }
			// Also sets grid column 1 to 22 or 0 pixels, so the TextBox takes the button's space
			// when the button is hidden.
			set 
			{
				if (value)
				{
					imgButton.Visibility = Visibility.Visible;
					grdMain.ColumnDefinitions[1].Width = new GridLength(22);
				}
				else
				{
					imgButton.Visibility = Visibility.Collapsed;
					grdMain.ColumnDefinitions[1].Width = new GridLength(0);
				}
			}
		}
		//-------------------------------------------------------------------------------------
		public int SelectionLength
		{
			get { return txtBox.SelectionLength; }
			set { txtBox.SelectionLength = value; }
		}
		//-------------------------------------------------------------------------------------
		public int SelectionStart
		{
			get { return txtBox.SelectionStart; }
			set { txtBox.SelectionStart = value; }
		}
		//-------------------------------------------------------------------------------------
		public string Skonto
		{
			get { return Rechner.Skonto; }
			set { Rechner.Skonto = value; }
		}
		//-------------------------------------------------------------------------------------
		public string SubTitel
		{
			get { return lblSubtitel.Content.ToString();}
			set {lblSubtitel.Content = value;}
		}
		//-------------------------------------------------------------------------------------
		public string Text
		{
			get { return txtBox.Text; }
			set { txtBox.Text = value; }
		}
		//-------------------------------------------------------------------------------------
		public System.Windows.Controls.ContextMenu TextBoxContextMenu
		{
			get { return txtBox.ContextMenu; }
			set { txtBox.ContextMenu = value; }
		}
		//-------------------------------------------------------------------------------------
		public string Titel
		{
			get { return lblTitel.Content.ToString(); }
			set { lblTitel.Content = value; }
		}
		//-------------------------------------------------------------------------------------
		public Brush TitelForeground
		{
			get { return lblTitel.Foreground; }
			set{lblTitel.Foreground = value;}
		}
		//-------------------------------------------------------------------------------------
		public bool TitelVisible
		{
			get { return spTitel.Visibility == Visibility.Visible; }
			set
			{
				if (value) spTitel.Visibility = Visibility.Visible;
				else spTitel.Visibility = Visibility.Hidden;
			}
		}
		//-------------------------------------------------------------------------------------
		public string Waehrung
		{
			get { return Rechner.Waehrung; }
			set { Rechner.Waehrung = value; }
		}
		//-------------------------------------------------------------------------------------
		//-------------------------------------------------------------------------------------
		public void SetFocus()
		{
			try
			{
				this.txtBox.Focus();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), "SetFocus");
			}
		}
		//-------------------------------------------------------------------------------------
		private void FindAndOpenRS(RecordSet rs, string SuchText)
		{
			if (mAutoComplete == eAutoCompleteModus.BLZ)
			{
				rs.Open("SELECT * FROM banken8 WHERE BLZ Like '" + SuchText + "%'", mDataSource);
			}
			else if (mAutoComplete == eAutoCompleteModus.Name || mAutoComplete == eAutoCompleteModus.Umbuch)
			{
				string aDrittel = "";
				if ((SuchText.EndsWith("ä") || SuchText.EndsWith("ö")) || SuchText.EndsWith("ü")) aDrittel = " OR Name Like '" + SuchText.ToUpper() + "%'";
				else if ((SuchText.EndsWith("Ä") || SuchText.EndsWith("Ö")) || SuchText.EndsWith("Ü")) aDrittel = " OR Name Like '" + SuchText.ToLower() + "%'";
				if (SuchText.Length < 3)
				{
					rs.OpenSearch("SELECT * FROM Empfänger", "Name Like '" + SuchText + "%'" + aDrittel, mDataSource);
				}
				else
				{
					rs.OpenSearch("SELECT * FROM Empfänger", "Name Like '%" + SuchText + "%'" + aDrittel, mDataSource);
				}
			}
			else if (mAutoComplete == eAutoCompleteModus.Kat)
			{
				// Escapes the underscore with a backslash and an ESCAPE clause, so "_" matches a
				// literal underscore and not any single character. Only rows with Aktiv = 0 are
				// searched.
				if (SuchText.Contains("_"))
				{
					string aNewText = SuchText.Replace("_", "\\_");
					rs.Open("SELECT * FROM Kategorien WHERE Aktiv = 0 AND Kategorie Like '" + aNewText + "%' ESCAPE '\\'", mDataSource);
				}
				else
				{
					rs.Open("SELECT * FROM Kategorien WHERE Aktiv = 0 AND Kategorie Like '" + SuchText + "%'", mDataSource);
				}
			}
			else if (mAutoComplete == eAutoCompleteModus.Umbuch)
			{
				rs.OpenSearch("SELECT * FROM Konten","Name Like '" + SuchText + "%' OR KontoName Like '" + SuchText + "%'", mDataSource);
			}
			else if (mAutoComplete == eAutoCompleteModus.UmbOff)
			{
				rs.OpenSearch("SELECT * FROM Konten", "KontoName Like '" + SuchText + "%'", mDataSource);
			}
		}
		//-------------------------------------------------------------------------------------
		bool KeyIsNumeric(Key k)
		{
			if (k >= Key.D0 && k <= Key.D9 || k >= Key.NumPad0 && k <= Key.NumPad9)
				return true;
			else
				return false;
		}
		//-------------------------------------------------------------------------------------
		bool KeyIsLetter(Key k)
		{
			// Accepts A–Z plus four Oem keys.
			if (k >= Key.A && k <= Key.Z || k == Key.Oem7 || k == Key.Oem1 || k == Key.Oem3 || k == Key.Oem4)
				return true;
			else
				return false;
		}
		//-------------------------------------------------------------------------------------
		bool KeyIsSepaValid(Key k)
		{
			if (k == Key.Divide || k == Key.Space || k == Key.Oem2 || k == Key.OemPlus ||
				k == Key.OemMinus || k == Key.Oem6)
				return true;
			else
				return false;
		}
		//-------------------------------------------------------------------------------------
		private void DoAutoComplete()
		{
			try
			{
				if (mAutoComplete != eAutoCompleteModus.None)
				{
					int aStart = txtBox.SelectionStart;
					int aLen = txtBox.SelectionLength;
					string aSuchText="";
					if (aLen == 0) aSuchText = txtBox.Text;
					else
					{
						aSuchText = txtBox.Text.Substring(0, aStart);
					}
					if (aSuchText.Length > 0)
					{
						if (aSuchText.Contains("'"))
						{
							aSuchText = aSuchText.Replace("'", "");
						}
						txtSearch.Text = aSuchText;
						RecordSet rsVwz = null;
						RecordSet rs = new RecordSet();
						MibelixKonten aKtoQry = null;
						FindAndOpenRS(rs, aSuchText);
						if (mAutoComplete == eAutoCompleteModus.Name)
						{
							if (rs.RecordCount == 1)
							{
								int aId = rs.GetLong("ID");
								rsVwz = new RecordSet("SELECT * FROM Zahlungen WHERE EmpfId = " + aId.ToString() + " AND Typ = " + ((int)MibelixProcs.eZahlTyp.Buchung).ToString(), mDataSource);
							}
						}
						else if (mAutoComplete == eAutoCompleteModus.Kat)
						{
							if (mKats == null) mKats = new MibelixKategorien(mDataSource);
						}
						else if (mAutoComplete == eAutoCompleteModus.Umbuch)
						{
						}
						else if (mAutoComplete == eAutoCompleteModus.UmbOff)
						{
							aKtoQry = new MibelixKonten(mDataSource, mibelixKontoTyp.Girokonto);
						}
						if (rs.RecordCount > 0)
						{
							List<Entry> alst = new List<Entry>();
							// Takes at most 19 entries. It stops earlier at the end of whichever
							// record set is being stepped: rs for a plain result, rsVwz for the
							// payment list.
							for (int i = 0; i < 19; i++)
							{
								Entry entry;
								if (rsVwz == null)
								{
									if (aKtoQry != null)
										entry = new Entry(mAutoComplete, rs, aKtoQry); 
									else
										entry = new Entry(mAutoComplete, rs, mKats); 

									alst.Add(entry);
									rs.MoveNext();
									if (rs.EOF) break;
								}
								else
								{
									entry = new Entry(mAutoComplete, rs, rsVwz);
									alst.Add(entry);
									rsVwz.MoveNext();
									if (rsVwz.EOF) break;
								}
							}
							lstPopup.ItemsSource = alst;
							lstPopup.SelectedIndex = 0;
							lstPopup.Visibility = Visibility.Visible;
							// Completes the text with the first entry's MainText and selects the
							// added tail so further typing replaces it. Example: typed "Ste" with
							// first entry "Stefan" gives text "Stefan", SelectionStart 3, and a
							// selection running to the end (length 99).
							string newText = alst[0].MainText;
							if (newText.Length > aSuchText.Length && newText.StartsWith(aSuchText, StringComparison.CurrentCultureIgnoreCase))
							{
								txtBox.Text = aSuchText + newText.Substring(aSuchText.Length);
								txtBox.SelectionStart = aSuchText.Length;
								txtBox.SelectionLength = 99;
							}
							// For categories, the first match's KatId is announced at once through
							// EntrySelected. It uses a fresh Entry holding only KatId, and the
							// focus flag is discarded.
							if (mAutoComplete == eAutoCompleteModus.Kat)
							{
								if (alst[0].KatId > 0)
								{
									Entry aK = new Entry();
									aK.KatId = alst[0].KatId;
									bool aDummy = false;

									if (EntrySelected != null)
									{
										EntrySelected(this, aK, ref aDummy);
									}
								}
							}
							popUp.IsOpen = true;
						}
						else
						{ 
							popUp.IsOpen = false;
							lstPopup.ItemsSource = null;
						}
					}
					else
					{
						popUp.IsOpen = false;
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.ToString(), "DoAutoComplete");
			}
		}
		//-------------------------------------------------------------------------------------
		private void SelectEntry(ref bool FocusHandled)
		{
			Entry entry = (Entry)lstPopup.SelectedItem;
			if (entry != null)
			{
				if (mAutoComplete == eAutoCompleteModus.Name || mAutoComplete == eAutoCompleteModus.Umbuch)
					txtBox.Text = entry.Name;
				else if (mAutoComplete == eAutoCompleteModus.BLZ)
					txtBox.Text = entry.BLZ;
				else if (mAutoComplete == eAutoCompleteModus.BIC)
					txtBox.Text = entry.BIC;
				else if (mAutoComplete == eAutoCompleteModus.Kat)
					txtBox.Text = entry.Name;
                
                if (EntrySelected != null) EntrySelected(this, entry, ref FocusHandled);
				popUp.IsOpen = false;
			}
		}
		//-------------------------------------------------------------------------------------
		bool IsNumeric(string s)
		{
			if (string.Compare(s, "0") >= 0 && string.Compare(s, "9") <= 0)
				return true;
			else if (s == ",")
				return true;
			else
				return false;
		}
		//-------------------------------------------------------------------------------------
		bool IsLetter(string s)
		{
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[a-zA-Z]+$");
			return regex.IsMatch(s);
		}
		//-------------------------------------------------------------------------------------
		bool IsSepaValid(string s)
		{
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[/?+\-\.():&*$%äÄöÖüÜß]");
			return regex.IsMatch(s);
		}
		//-------------------------------------------------------------------------------------
		bool IsReferenzValid(string s)
		{
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[/?+\-\.():]");
			return regex.IsMatch(s);
		}
		//-------------------------------------------------------------------------------------
		private void txtBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (!mNoChangeEvent)
				{
					mNoChangeEvent = true;
					if (txtBox.Text.Contains("'"))
					{
						txtBox.Text = txtBox.Text.Replace("'", "");
					}
					if (mbDoAutoComp)
					{
						DoAutoComplete();
						mbDoAutoComp = false;
					}
					if (mModus == eModus.Vwz)
					{
						int aL = txtBox.Text.Length;
						// With one character or fewer the plain title stays. Example: 25
						// characters show "noch 115 von 140 Zeichen".
						if (aL > 1)
							lblTitel.Content = "Verwendungszweck - noch " + (140 - aL).ToString() + " von 140 Zeichen";
						else
							lblTitel.Content = "Verwendungszweck";
					}

					if (TextChanged != null) TextChanged(sender, e);
					// --- Wenn die BLZ 8-stellig eingegeben wurde, wird in der Datenbank gesucht ---
					if (mAutoComplete == eAutoCompleteModus.BLZ && txtBox.Text.Length == 8)
					{
						if (EntrySelected != null && mDataSource != null)
						{
							RecordSet rs = new RecordSet("SELECT * FROM banken8 WHERE BLZ = '" + txtBox.Text + "'", mDataSource);
							if (!rs.EOF)
							{
								Entry entry2 = new Entry();
								entry2.BLZ = txtBox.Text;
								entry2.Name = rs.GetValue("Bezeichnung");
								entry2.Ort = rs.GetValue("Ort");
								entry2.BIC = rs.GetValue("BIC");
								bool aDummy = false;
								EntrySelected(this, entry2, ref aDummy);
							}
						}
					}
				}
				mNoChangeEvent = false;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), "MibelixText_TextChanged");
			}
		}
		//-------------------------------------------------------------------------------------
		private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{

			if (e.NewSize.Height > 14)
			{ 
				
				
				double aFonth;
				// In multi-line Vwz mode the title's share shrinks as lines increase. Example:
				// height 60 and 2 lines give 60/3.4 ≈ 17.6, and the TextBox height becomes 60 −
				// 17.6 = 42.4, aligned to the top.
				if (mModus == eModus.Vwz)
				{
					if (mLines == 1)
					{
						aFonth = e.NewSize.Height / 2;
						txtBox.Height = Double.NaN;
						txtBox.VerticalAlignment = VerticalAlignment.Stretch;
					}
					else if (mLines == 2)
					{
						aFonth = e.NewSize.Height / ((double)mLines * 1.7);
						txtBox.Height = e.NewSize.Height - aFonth;
						txtBox.VerticalAlignment = VerticalAlignment.Top;
					}
					else if (mLines == 3)
					{
						aFonth = e.NewSize.Height / ((double)mLines*1.6);
						txtBox.Height = e.NewSize.Height - aFonth;
						txtBox.VerticalAlignment = VerticalAlignment.Top;
					}
					else
					{
						aFonth = e.NewSize.Height / ((double)mLines * 1.5);
						txtBox.Height = e.NewSize.Height - aFonth;
						txtBox.VerticalAlignment = VerticalAlignment.Top;
					}
				}
				else
				{ 
					if (TitelVisible) aFonth = e.NewSize.Height / 2;
					else aFonth = e.NewSize.Height / 1.4;
				}

				// Keeps the text font between 8 and 24. Example: height 40 without a title gives
				// 28.6, which is capped at 24.
				if (aFonth < 8) aFonth = 8;
				if (aFonth > 24)
				{ 
					aFonth = 24;
				}
				lblTitel.FontSize = aFonth / 1.8;
				lblSubtitel.FontSize = lblTitel.FontSize;
				txtBox.FontSize = aFonth;
				txtBox.FontStretch = FontStretches.SemiExpanded;
				// The tiled line brush gets one cell per character, about 0.558 font heights wide.
				lineBrush.Viewport = new Rect(4, 3, aFonth * 0.558, aFonth * 1.2);
				// Guide lines sit 2.2, 4.4 and 6.6 font heights from the left. With the 0.55 width
				// factor used below, that puts one line after every four characters.
				lnIBAN_1.X1 = 5 + aFonth * 2.2;
				lnIBAN_1.X2 = 5 + aFonth * 2.2;
				lnIBAN_2.X1 = 5 + aFonth * 4.4;
				lnIBAN_2.X2 = 5 + aFonth * 4.4;
				lnIBAN_3.X1 = 5 + aFonth * 6.6;
				lnIBAN_3.X2 = 5 + aFonth * 6.6;
				// Width is 12 plus MaxLength characters at 0.55 font heights each, plus the button
				// if shown. Example: MaxLength 22 at font 16 gives 12 + 193.6 = 205.6.
				if (mAutoSize)
				{
					if (ShowButton)
						txtBox.Width = ((double)12 + ((double)txtBox.MaxLength) * aFonth * 0.55) + imgButton.Width;
					else
						txtBox.Width = ((double)12 + ((double)txtBox.MaxLength) * aFonth * 0.55);
					this.Width = txtBox.Width;
				}
				if (!TitelVisible)
				{
					txtBox.Height = this.Height;
				}
			}
		}
		//-------------------------------------------------------------------------------------
		private void Image_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (mModus == eModus.Betrag)
			{
				popRechner.IsOpen = !popRechner.IsOpen;
				Rechner.txtBox = this;
				Rechner.Background = BralaLia.Serializer.Colors.Farben.GetColor(Mibelix.Banco.Serialize.BanCoColors.eColors.colText);
				if (popRechner.IsOpen)
				{
					Rechner.Close -= new MibelixRechner.DelegateClose(Rechner_Close);
					Rechner.Close += new MibelixRechner.DelegateClose(Rechner_Close);
					Rechner.Open -= new MibelixRechner.DelegateOpen(Rechner_Open);
					Rechner.Open += new MibelixRechner.DelegateOpen(Rechner_Open);
					Rechner.SkontoAbzug -= new MibelixRechner.SkontoEventHandler(Rechner_SkontoAbzug);
					Rechner.SkontoAbzug += new MibelixRechner.SkontoEventHandler(Rechner_SkontoAbzug);
				}
			}
			else if (mModus == eModus.Vwz)
			{
				ShowVwzContextMenu();
			}
			else if (mModus == eModus.TextSchl)
			{
				ShowTextSchlContextMenu();
			}
			else
			{
				if (ButtonClick != null) ButtonClick(this, e);
			}
		}
		//-------------------------------------------------------------------------------------
		private void Rechner_SkontoAbzug(string skonto)
		{
			if (SkontoAbzug != null) SkontoAbzug(skonto);
		}
		//-------------------------------------------------------------------------------------
		private void Rechner_Close() 
		{ 
			popRechner.IsOpen = false; 
		}
		//-------------------------------------------------------------------------------------
		private void Rechner_Open() 
		{
			popRechner.IsOpen = true; 
		}
		//-------------------------------------------------------------------------------------
		private void txtBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			mbDoAutoComp = true;
			if (mModus == eModus.Betrag)
			{
				if (e.Key == Key.Tab || e.Key == Key.Delete || e.Key == Key.Left || e.Key == Key.Right)
				{
				}
				else if (e.Key == Key.Back)
				{
				}
				else if (e.Key == Key.OemComma || e.Key == Key.Decimal)
				{
					if (txtBox.Text.Contains(",")) e.Handled = true;
				}
				else if (e.Key == Key.OemPeriod)
				{
					if (!txtBox.Text.Contains(","))
					{
						int start = txtBox.SelectionStart;
						if (start == 0) txtBox.Text = "," + txtBox.Text;
						else if (start == txtBox.Text.Length) txtBox.Text += ",";
						else txtBox.Text = txtBox.Text.Substring(0, start) + "," + txtBox.Text.Substring(start);
						txtBox.SelectionStart = start + 1;
					}
					e.Handled = true;
				}
				else if (Offline && (e.Key == Key.OemMinus || e.Key == Key.Subtract))
				{
					if (!txtBox.Text.Contains("-"))
					{
						txtBox.Text = "-" + txtBox.Text;
						txtBox.SelectionStart = txtBox.SelectionStart + 1;
					}
					e.Handled = true;
				}
				else if (e.Key == Key.OemPlus || e.Key == Key.Add || e.Key == Key.OemMinus || e.Key == Key.Subtract || e.Key == Key.Multiply || e.Key == Key.Divide || e.Key == Key.Return)
				{
					Rechner.txtBox = this;
					Rechner.KeyPressed(e.Key);
					popRechner.IsOpen = true;
					Rechner.Close -= new MibelixRechner.DelegateClose(Rechner_Close);
					Rechner.Close += new MibelixRechner.DelegateClose(Rechner_Close);
					Rechner.Open -= new MibelixRechner.DelegateOpen(Rechner_Open);
					Rechner.Open += new MibelixRechner.DelegateOpen(Rechner_Open);
					e.Handled = true;
					txtBox.Focus();
				}
				else if (e.Key == Key.Escape)
				{
					popRechner.IsOpen = false;
					e.Handled = true;
					txtBox.Focus();
				}
			}
			//-------------------------------------------------------------
			if (e.Key == Key.Down)
			{
				if (popUp.IsOpen)
				{
					lstPopup.Focus();
				}
			}
			else if (e.Key == Key.Return)
			{
				bool aHandled = false;
				if (mAutoComplete != eAutoCompleteModus.None)
				{
					SelectEntry(ref aHandled);
				}
				else if (txtBox.LineCount > mLines-1) e.Handled = true; 
				if (!aHandled)
					if (PreKeyDown != null) PreKeyDown(this, e);
			}
			else if (e.Key == Key.Back)
			{
				// Backspace turns off autocomplete for this keystroke, so deleting a completed
				// tail does not complete it again at once.
				if (mAutoComplete != eAutoCompleteModus.None) mbDoAutoComp = false;
			}
			else if (e.Key == Key.Delete)
			{
				// With autocomplete on, Delete makes the next TextChanged pass do nothing,
				// including the forwarded TextChanged event.
				if (mAutoComplete != eAutoCompleteModus.None) mNoChangeEvent = true;
			}
			else if(e.Key == Key.Tab)
			{
				popUp.StaysOpen = false;
				popUp.IsOpen = false;
            }//-------------------------------------------------------------
            // Spaces are refused in bank and account code fields.
            if (mModus == eModus.Bic || mModus == eModus.Iban || mModus == eModus.Blz || mModus == eModus.Konto)
			{
				if (e.Key == Key.Space) e.Handled = true;
			}
		}

		//-------------------------------------------------------------------------------------
		private void lstPopup_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			bool aHandled = false;
			SelectEntry(ref aHandled);
		}

		//-------------------------------------------------------------------------------------
		private void lstPopup_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				bool aHandled = false;
				SelectEntry(ref aHandled);
				lstPopup.Visibility = Visibility.Hidden;
			}
		}

		//-------------------------------------------------------------------------------------
		private void txtBox_LostFocus(object sender, RoutedEventArgs e)
		{
			if (mModus == eModus.Betrag)
			{
				if (!popRechner.IsOpen && !ModusIsRechner)
				{
					if (!String.IsNullOrWhiteSpace(txtBox.Text))
					{
						double aDbl = MibelixProcs.BetragWert(txtBox.Text); 
						txtBox.Text = MibelixProcs.FormatBetragOut(aDbl);
					}
				}
			}
			string aNeu = txtBox.Text.Trim();
			if (aNeu != txtBox.Text)
			{
				txtBox.Text = aNeu;
			}
		}

		//-------------------------------------------------------------------------------------
		private void lstPopup_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
		}

		//-------------------------------------------------------------------------------------
		private void ShowVwzContextMenu()
		{
			try
			{
				ContextMenu cm =this.ContextMenu;
				cm.Items.Clear();
				MenuItem mi = new MenuItem() { Header = "Platzhalter einfügen", FontWeight = FontWeights.Bold };
				cm.Items.Add(mi);

				AddMenuItemPlatz(mi, "@DATUMLAN@", "Datum lang");
				AddMenuItemPlatz(mi, "@DATUMK@", "Datum kurz");
				mi.Items.Add(new Separator());
				AddMenuItemPlatz(mi, "@JJ@", "Aktuelles Jahr lang");
				AddMenuItemPlatz(mi, "@J@", "Aktuelles Jahr kurz");
				mi.Items.Add(new Separator());
				AddMenuItemPlatz(mi, "@MONATLA@", "Monat lang");
				AddMenuItemPlatz(mi, "@M@", "Monat kurz");
				AddMenuItemPlatz(mi, "@M/J@", "Monat/Jahr kurz");
				mi.Items.Add(new Separator());
				AddMenuItemPlatz(mi, "@W@", "Kalenderwoche");
				AddMenuItemPlatz(mi, "@WW@", "Kalenderwoche mit führender Null");
				mi.Items.Add(new Separator());
				AddMenuItemPlatz(mi, "@Q@", "Quartal");
				AddMenuItemPlatz(mi, "@H@", "Halbjahr");
				mi.Items.Add(new Separator());
				MenuItem mis = new MenuItem() { Header = "Weitere Platzhalter", FontWeight = FontWeights.Bold };
					
				mi.Items.Add(mis);

				AddMenuItemPlatz(mis, "@MONAT+1@", "nächster Monat lang");
				AddMenuItemPlatz(mis, "@M+1@", "nächster Monat kurz");
				AddMenuItemPlatz(mis, "@M+1/JJ@", "nächster Monat inkl. Jahr kurz");
				AddMenuItemPlatz(mis, "@MONAT+1 JJJJ@", "nächster Monat inkl. Jahr lang");
				mis.Items.Add(new Separator());
				AddMenuItemPlatz(mis, "@MONAT-1@", "letzter Monat lang");
				AddMenuItemPlatz(mis, "@M-1@", "letzter Monat kurz");
				AddMenuItemPlatz(mis, "@M-1/JJ@", "letzter Monat inkl. Jahr kurz");
				AddMenuItemPlatz(mis, "@MONAT-1 JJJJ@", "letzter Monat inkl. Jahr lang");
				mis.Items.Add(new Separator());
				AddMenuItemPlatz(mis, "@Q+1@", "nächstes Quartal");
				AddMenuItemPlatz(mis, "@Q+1/JJ@", "nächstes Quartal inkl. Jahr");
				AddMenuItemPlatz(mis, "@Q-1@", "letztes Quartal");
				AddMenuItemPlatz(mis, "@Q-1/JJ@", "letztes Quartal inkl. Jahr");

				cm.Items.Add(new Separator());
				mi = new MenuItem() { Header = "Textbaustein einfügen", FontWeight = FontWeights.Bold };
				cm.Items.Add(mi);

				if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.OptTextbausteine))
				{
					GetTextbausteine();
				}
				if (mTextbausteine != null && mTextbausteine.Length > 0)
				{
					for (int i = 0; i < mTextbausteine.Length; i++)
					{
						AddMenuItemText(mi, i, mTextbausteine[i]);
					}
					mi.Items.Add(new Separator());
				}
				MenuItem miN = new MenuItem() { Header = "Aktuellen Verwendungszweck als Textbaustein definieren" };
				miN.FontWeight = FontWeights.Normal;
				mi.Items.Add(miN);
				miN.Click += new RoutedEventHandler(NeuerTextbaustein_Click);

				cm.PlacementTarget = txtBox;
				cm.IsOpen = true;
			}
			catch
			{
			}
		}
		//-------------------------------------------------------------------------------------
		private void NeuerTextbaustein_Click(object sender, RoutedEventArgs e)
		{
			if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.OptTextbausteine, true))
			{

				if (txtBox.Text.Length > 3)
				{
					RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)MibelixProcs.eDatAllg.Textbausteine).ToString(), mDataSource);
					if (rs.EOF)
					{
						RecordSet rsId = new RecordSet();
						int neuId = rsId.GetMax("ID", "Daten", mDataSource) + 1;
						rsId = null;
						rs.AddNew();
						rs.SetLong("ID", neuId);
						rs.SetLong("Typ", ((long)MibelixProcs.eDatAllg.Textbausteine));
					}
					if (mTextbausteine != null && mTextbausteine.Length > 0)
					{
						string aLine = string.Join('\t'.ToString(), mTextbausteine);
						aLine = aLine + '\t' + txtBox.Text;
						rs.SetValue("Daten", aLine);
					}
					else
					{
						rs.SetValue("Daten", txtBox.Text);
					}
					rs.Update();
					rs.Close();
					rs = null;
				}
				else
				{
					MessageBox.Show("Bitte geben Sie mindestens 4 Zeichen im Verwendungszweck ein, um diesen als Textbaustein zu definieren.", "Textbaustein");
				}
			}
		}
		//-------------------------------------------------------------------------------------
		private void AddMenuItemPlatz(MenuItem top, String text)
		{
			MenuItem mi = new MenuItem() { Header = text, FontWeight = FontWeights.Normal };
			top.Items.Add(mi);
			mi.Click += new RoutedEventHandler(mnuVwz_Click);
		}
		//-------------------------------------------------------------------------------------
		private void AddMenuItemPlatz(MenuItem top, string platzhalter, String text)
		{
			string ersetzung = AutoText.Get(platzhalter);
			MenuItem mi = new MenuItem();
			mi.Header = platzhalter + " = " + text + " (" + ersetzung + ")";
			mi.FontWeight = FontWeights.Normal;
			top.Items.Add(mi);
			mi.Click += new RoutedEventHandler(mnuVwz_Click);
		}
		//-------------------------------------------------------------------------------------
		private void AddMenuItemText(MenuItem top, int nr, String text)
		{
			MibelixTextbaustein miT = new MibelixTextbaustein();
			miT.Text = text;
			miT.Nr = nr;
			top.Items.Add(miT);
			miT.Click += new MibelixTextbaustein.ClickDel(mnuTextbaustein_Click);
			miT.Delete += new MibelixTextbaustein.DeleteDel(mnuTextbaustein_Delete);
		}
		//-------------------------------------------------------------------------------------
		private void mnuTextbaustein_Delete(int nr, string text)
		{
			RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)MibelixProcs.eDatAllg.Textbausteine).ToString(), mDataSource);
			System.Text.StringBuilder aNeu= new System.Text.StringBuilder();
			for (int i = 0; i < mTextbausteine.Length; i++)
			{
				if (i != nr)
				{
					if (aNeu.Length > 0) aNeu.Append('\t');
					aNeu.Append(mTextbausteine[i]);
				}
			}
			rs.SetValue("Daten", aNeu.ToString());
			rs.Update();
			rs.Close();
			rs = null;
		}
		//-------------------------------------------------------------------------------------
		private void ShowTextSchlContextMenu()
		{
			try
			{
				ContextMenu cm = this.ContextMenu;
				cm.Items.Clear();
				cm.Items.Add(new MibelixHeader() { Title = "Textschlüssel wählen", Page = BralaLia.mibelixPages.wpfErw });
				cm.Items.Add(new MenuItem() { Header = "NONE (Gutschrift)" });
				cm.Items.Add(new MenuItem() { Header = "SALA (Lohn/Gehalt)" });
				cm.Items.Add(new MenuItem() { Header = "PENS (Rente)" });
				cm.Items.Add(new MenuItem() { Header = "CBFF (VL)" });
				cm.Items.Add(new MenuItem() { Header = "CBFR (Alters-VL)" });
				cm.Items.Add(new MenuItem() { Header = "CHAR (Spende)" });
				foreach (Object o in cm.Items)
				{
					if (o is MenuItem) ((MenuItem)o).Click += new RoutedEventHandler(mnuTextSchl_Click);
				}
				cm.PlacementTarget = txtBox;
				cm.IsOpen = true;
			}
			catch
			{
			}
		}
		//-------------------------------------------------------------------------------------
		private void mnuTextSchl_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			// Example: "SALA (Lohn/Gehalt)" puts "SALA" into the field.
			txtBox.Text = mi.Header.ToString().Substring(0, 4);
		}
		//-------------------------------------------------------------------------------------
		private void mnuTextbaustein_Click(string text)
		{
			if (txtBox.SelectionLength > 0)
			{
				txtBox.SelectedText = text;
			}
			else
			{
				txtBox.Text = txtBox.Text.Insert(txtBox.CaretIndex, text);
			}
		}
		//-------------------------------------------------------------------------------------
		private void mnuVwz_Click(object sender, RoutedEventArgs e)
		{
			// Cuts the header after the second '@'. Example: "@Q@ = Quartal (…)" has its second
			// '@' at index 2, so "@Q@" is inserted.
			MenuItem mi = sender as MenuItem;
			string aVwz = mi.Header.ToString();
			int aStart = aVwz.IndexOf('@', 1);
			if (aStart > 1)
			{
				string aVwzOut = aVwz.Substring(0, aStart+1);
				if (txtBox.SelectionLength > 0)
				{
					txtBox.SelectedText = aVwzOut;
				}
				else
				{
					txtBox.Text = txtBox.Text.Insert(txtBox.CaretIndex, aVwzOut);
				}
			}
		}
		//-------------------------------------------------------------------------------------
		private void txtBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			if (IsNumeric(e.Text))
			{
				if (mModus == eModus.Betrag)
				{
					// Blocks a third decimal digit typed after the comma with no selection.
					// Example: "12,34" has the comma at 2 and length 5, and 2 < 3, so the digit is
					// refused; "12,3" still accepts one more.
					if (txtBox.Text.Contains(","))
					{
						int aCIdx = txtBox.Text.IndexOf(',');
						if (aCIdx < txtBox.Text.Length - 2)
						{
							if (txtBox.SelectionStart > aCIdx && txtBox.SelectionLength == 0)
							{
								e.Handled = true;
							}
						}
					}
				}
				else if (mModus == eModus.Konto || mModus == eModus.Blz || mModus == eModus.Iban || mModus == eModus.Bic)
				{
					if (e.Text == ",") e.Handled = true;
				}
			}
			else if (IsLetter(e.Text))
			{
				// Iban and Bic are not in this list, so they accept letters.
				if (mModus == eModus.Betrag || mModus == eModus.Blz || mModus == eModus.Konto)
					e.Handled = true;
			}
			else if (mModus == eModus.Referenz)
			{
				if (!IsReferenzValid(e.Text))
				{
					e.Handled = true;
				}
			}
			else if (mModus == eModus.Betrag && e.Text == ".")
			{
				if (!txtBox.Text.Contains(","))
				{
					int start = txtBox.SelectionStart;
					if (start == 0) txtBox.Text = "," + txtBox.Text;
					else if (start == txtBox.Text.Length) txtBox.Text += ",";
					else txtBox.Text = txtBox.Text.Substring(0, start) + "," + txtBox.Text.Substring(start);
					txtBox.SelectionStart = start + 1;
				}
				e.Handled = true;
			}
			else if (IsSepaValid(e.Text))
			{
				if (mModus == eModus.Betrag || mModus == eModus.Blz || mModus == eModus.Bic || mModus == eModus.Konto || mModus == eModus.Iban)
					e.Handled = true;
			}
			else if (mModus == eModus.Notiz)
			{
				if(e.Text != "#" && e.Text != "€")
					e.Handled = true;
			}
			else if (mModus == eModus.Kategorie)
			{
				if (e.Text != "_")
					e.Handled = true;
			}
			else
				e.Handled = true;
		}
		//-------------------------------------------------------------------------------------
		private void txtBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{

		}
		//-------------------------------------------------------------------------------------
		private void txtBox_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (txtBox.IsReadOnly)
			{
				Image_MouseUp(sender, e);
			}
		}
		private void txtBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (txtBox.IsReadOnly)
			{
				Image_MouseUp(sender, e);
			}
		}
		//-------------------------------------------------------------------------------------
		private void GetTextbausteine()
		{
			mTextbausteine = null;
			RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)MibelixProcs.eDatAllg.Textbausteine).ToString(), mDataSource);
			rs.MoveFirst();
			if (!rs.EOF)
			{
				string aLine = rs.GetValue("Daten");
				if (aLine.Length > 3)
				{
					mTextbausteine = aLine.Split('\t');
				}
			}
			rs.Close();
			rs = null;
		}

		/// <summary>
		/// Clears the link between the calculator's Rechnungen object and a text box, and drops
		/// Rechnungen, when the control unloads.
		/// </summary>
		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			if (Rechner != null && Rechner.Rechnungen != null)
			{
				Rechner.Rechnungen.txtBox = null;
				Rechner.Rechnungen = null;
			}
		}
	}
}
