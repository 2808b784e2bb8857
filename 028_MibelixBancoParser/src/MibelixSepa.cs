/*
 * Converts SEPA payment XML into lists of MibelixAuftrag orders and builds SEPA XML from those
 * lists. Parse decodes the string and reads the first PmtMtd element to choose the credit-transfer
 * (TRF) or direct-debit (DD) walk. That walk visits every element in document order, collects
 * block-level values and stores one order per transaction. GenerateXML and GenerateXMLSammel set
 * version, format and flags; GetXML then picks a list and a per-version builder that writes the
 * root, a GrpHdr, one PmtInf taken from the first order, and one transaction per order. The field
 * eGutLast selects the list for indexed access, and the builders set aktAuftrag and xNS before
 * calling the shared part methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Parser
{
    public class MibelixSepa
    {
        #region Variablen

        /// <summary>
        /// Two order lists indexed by the numeric value of eGutLast. GetXML treats index 0 as the
        /// credit-transfer list and index 1 as the direct-debit list. Every indexed access in this
        /// class assumes the array has at least two entries.
        /// </summary>
        private List<MibelixAuftrag>[] m_Auftraege;
        /// <summary>
        /// Index of the order to return. Auftrag(ind) writes it and the getAuftrag getter reads it.
        /// </summary>
        private int mIndex = 0;
        /// <summary>
        /// Set to true by GenerateXMLSammel. GenerateXML does not touch it, so the value stays for
        /// later calls on the same instance. It controls the Grpg value, whether PmtInfId is
        /// written for anlage_3_2_3, and whether BtchBookg comes from the order.
        /// </summary>
        private bool mbSammel = false;
        /// <summary>
        /// When true, AddAuftrageber writes LclInstrm INST and takes its IPZ branches for the
        /// execution date. GenerateXML can also switch it on from the first order's Kennung.
        /// </summary>
        private bool mbIPZ = false;
        /// <summary>
        /// True only when the first order at index 0 has the exact Kennung "HKIPT". AddAuftrageber
        /// then writes ReqdExctnDt as a plain formatted value with no fallback for an empty date.
        /// </summary>
        private bool mbHKIPT = false;
        /// <summary>
        /// Passed as the umlaut flag to every GetSEPACoding call while building. It is derived from
        /// the numeric value of the requested version.
        /// </summary>
        private bool bUmlaute = false;
        /// <summary>
        /// File number stamped on each parsed order. New account or payment blocks raise it.
        /// Nothing in Parse resets it, so it keeps counting across several Parse calls on one
        /// instance.
        /// </summary>
        private int mDateiNr = 0;
        /// <summary>
        /// Creditor identifier from the direct-debit file being parsed. ParseLastschrift clears it
        /// at the start, CdtrSchmeId elements and per-transaction IDs overwrite it, and each stored
        /// order receives the value current at that moment.
        /// </summary>
        private string mGID = "";
        /// <summary>
        /// Set to true only by the anlage_3_3_7 builders and cleared by GetXML beforehand. When it
        /// is set, AddAuftrageber nests ReqdExctnDt in a Dt child, unless the IPZ branches apply.
        /// </summary>
        private bool bDtTm = false;
        /// <summary>
        /// When true, the parsers also keep transactions whose amount is zero or negative.
        /// Otherwise such transactions are skipped.
        /// </summary>
        private bool mCheck = false;
        /// <summary>
        /// Selects which of the two lists Count, Auftrag, Add and the builders work on. Parse, the
        /// GenerateXML(String) overloads and getXMLGut/GetXMLLast all overwrite it, so read it
        /// again after any of these calls.
        /// </summary>
        public mibelixGutLastKennung eGutLast { get; set; }

        /// <summary>
        /// Chosen pain version. Its numeric value is compared against 4, 5 and 6 in several places,
        /// so the order of the enum members matters.
        /// </summary>
        public mibelixXMLVersion xmlVersion { get; set; }
        
        /// <summary>
        /// Only mibelixXMLFormat.standard has builders. Any other value makes getXMLGut and
        /// GetXMLLast log and return an empty string.
        /// </summary>
        public mibelixXMLFormat xmlFormat { get; set; }

        private const string SEPA_XML_SCHEMA = "http://www.w3.org/2001/XMLSchema-instance";
        /// <summary>
        /// Literal declaration prepended by the newer builders. The declaration stored in sepaDoc
        /// is not part of XDocument.ToString output.
        /// </summary>
        private const string SEPA_DECLARATION = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";

        /// <summary>
        /// The order whose data the part methods read. Builders first point it at the first order
        /// for the header and PmtInf, then at each order in turn for the transactions.
        /// </summary>
        private MibelixAuftrag aktAuftrag;

        /// <summary>
        /// Namespace given to every created or matched element. The parsers take it from the parsed
        /// root and the builders set it from the target version, so it must be set before any
        /// CreateElement call.
        /// </summary>
        private XNamespace xNS;
        /// <summary>
        /// Holds the last parsed or generated document. Parse and each builder replace it.
        /// </summary>
        private XDocument sepaDoc;

        #endregion Variablen

        #region Lifecycle

        /// <summary>
        /// Leaves eGutLast at the default enum value, so Add puts orders into whichever list that
        /// value indexes.
        /// </summary>
        public MibelixSepa()
        {
            Init();
        }

        /// <summary>
        /// Sets eGutLast before Init, so orders passed to Add go to the list chosen by glKennung.
        /// </summary>
        public MibelixSepa(mibelixGutLastKennung glKennung)
        {
            eGutLast = glKennung;
            Init();
        }

        /// <summary>
        /// Parses at once with verbose error handling: a parse exception shows a MessageBox and the
        /// constructor still returns an instance.
        /// </summary>
        public MibelixSepa(string sXML)
        {
            Init();
            Parse(sXML, true);
        }

        /// <summary>
        /// mCheck is set after Init and before Parse, so zero or negative amounts are kept during
        /// this first parse.
        /// </summary>
        public MibelixSepa(string sXML, bool bCheck)
        {
            Init();
            mCheck = bCheck;
            Parse(sXML, true);
        }

        private void Init()
        {
            // Two lists are always created, so indexing by mibelixGutLastKennung stays valid
            // before any parse.
            m_Auftraege = new List<MibelixAuftrag>[2];
            m_Auftraege[0] = new List<MibelixAuftrag>();
            m_Auftraege[1] = new List<MibelixAuftrag>();
            // An empty document keeps sepaDoc non-null before the first Parse or build.
            sepaDoc = new XDocument();
            Logger.CheckIfLog( false );
        }

        #endregion Lifecycle

        #region Zugriff Auftrag

        /// <summary>
        /// Anzahl der Aufträge
        /// </summary>
        public Int32 Count
        {
            // Counts only the list selected by eGutLast. After parsing a DD file this is the
            // direct-debit list; after a TRF file it is the credit-transfer list.
            get { return m_Auftraege[ (Int32)eGutLast ].Count; }
        }

        /// <summary>
        /// Liefert den Auftrag mit dem gewünschten Index
        /// </summary>
        /// <param name="ind">Index des Auftrags</param>
        /// <returns>der Auftrag</returns>
        public MibelixAuftrag Auftrag(Int32 ind)
        {
            // The index is stored first because getAuftrag reads it. An index outside the list
            // makes the List indexer throw ArgumentOutOfRangeException.
            mIndex = ind;
            return getAuftrag;
        }

        /// <summary>
        /// The getter reads the order at mIndex from the active list. The setter appends instead of
        /// replacing, so assigning to it adds a new order.
        /// </summary>
        private MibelixAuftrag getAuftrag 
        {
            get { return m_Auftraege[ (Int32)eGutLast ][mIndex]; }
            set { m_Auftraege[ (Int32)eGutLast ].Add(value);}
        }

        /// <summary>
        /// Liefert die Aufträge als List<MibelixAuftrag>[]
        /// </summary>
        public List<MibelixAuftrag>[] Auftraege
        {
            // Returns the array itself, not a copy of its lists. A replacement array must have at
            // least two lists, because every indexed access uses index 0 or 1.
            get { return m_Auftraege; }
            set { m_Auftraege = value; }
        }

        /// <summary>
        /// Fügt diem Auftrag hinzu
        /// </summary>
        /// <param name="auftrag"></param>
        public void Add(MibelixAuftrag auftrag)
        {
            // The target list depends on eGutLast at the time of the call. Set the Kennung first,
            // for example through the constructor, or orders land in the default list.
            m_Auftraege[ (Int32)eGutLast ].Add(auftrag);
        }

        /// <summary>
        /// prüft die übergebenen Daten und gibt entsprechende Fehlermeldungen aus
        /// </summary>
        public Boolean Check(ref String Text, Boolean Verbose = false, Boolean PlatzhalterErlaubt = false)
        {
            // text2 starts as a copy of Text and is passed by reference, so CheckSepaString can
            // hand back an alternative text together with the list of offending characters.
            String text2 = Text;
            String invalidChars = "";

            // If the check passes, the method returns true. If it fails without Verbose, it
            // returns false without asking. With Verbose, the user decides whether the alternative
            // text replaces Text.
            if (!clsGlobal.CheckSepaString(ref Text, ref text2, ref invalidChars, PlatzhalterErlaubt ))
            {
                if (Verbose)
                {
                    // Drops the last two characters of the list before showing it. Precondition: a
                    // failed check leaves invalidChars at least two characters long, otherwise
                    // Substring throws ArgumentOutOfRangeException.
                    invalidChars = invalidChars.Substring(0, invalidChars.Length - 2);

                    // Yes copies text2 into Text and returns true; No returns false and leaves
                    // Text as CheckSepaString left it.
                    if (MessageBox.Show("Der Text enthält folgende(s) ungültige(s) Zeichen: " + invalidChars + "\r\nMöchten Sie diese Zeichen aus dem Text entfernen?",
                            "SEPA-Text-Prüfung",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question
                        ) == MessageBoxResult.Yes)
                    {
                        Text = text2;
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return true;
        }

        #endregion Zugriff Auftrag

        #region Import/Export

        /// <summary>
        /// Erstellt eine SEPA-XML aus den vorhandenen Auftragsdaten
        /// </summary>
        /// <param name="IPZ">Bool (optional) für IPZ-Parameter</param>
        /// <returns>Generiertes XML</returns>
        public String GenerateXML(String Version, Boolean IPZ = false)
        {
            Logger.CheckIfLog(true);
            Logger.WriteLog("GenerateXML: Pain = " + Version.ToString(), false);
            // eKenn starts as Gutschrift and is passed by reference, so GetXMLVersion can change
            // it from the version string. If it becomes Lastschrift, GetXML moves orders added at
            // index 0 into index 1 before building.
            mibelixGutLastKennung eKenn = mibelixGutLastKennung.mibelixParserGutschrift;
            mibelixXMLVersion      eXML = clsGlobal.GetXMLVersion(Version, ref eKenn);
            eGutLast = eKenn;
            return GenerateXML(mibelixXMLFormat.standard, eXML, IPZ);
        }

        /// <summary>
        /// Erstellt eine SEPA-XML aus den vorhandenen Auftragsdaten
        /// </summary>
        /// <param name="Format">XML-Format</param>
        /// <param name="Version">Pain-Version</param>
        /// <param name="IPZ">Bool (optional) für IPZ-Parameter</param>
        /// <returns>Generierntes XML</returns>
        public String GenerateXML(mibelixXMLFormat Format, mibelixXMLVersion Version, Boolean IPZ = false)
        {
            xmlFormat     =  Format;
            xmlVersion    =  Version;
            // Relies on the numeric order of mibelixXMLVersion. Only versions whose enum value is
            // above 6 let GetSEPACoding keep umlauts. Reordering the enum changes the character
            // handling of every output.
            bUmlaute      =  ((Int32)Version > 6);
            mbIPZ         =  IPZ;
            mbHKIPT       =  false;
            Logger.WriteLog("GenerateXML: Format = " + Format.ToString() + ", Version = " + Version.ToString(), false);

            // When IPZ was not requested, only the first order of list 0 is inspected. A Kennung
            // starting with "HKIP" switches mbIPZ on, and the exact value "HKIPT" also sets
            // mbHKIPT. For example, "HKIPZ" gives mbIPZ true and mbHKIPT false.
            if (!mbIPZ && m_Auftraege[0].Count > 0)
            {
                if (m_Auftraege[0][0].Kennung.StartsWith("HKIP"))
                {
                    mbIPZ = true;
                    if (m_Auftraege[0][0].Kennung == "HKIPT" ) mbHKIPT = true;
                    Logger.WriteLog("GenerateXML: HKIPZ", false);
                }
            }

            // The static clsGlobal.bPain119 flag is only logged here. AddAuftrageber reads it to
            // choose the date layout in the IPZ branch.
            if (clsGlobal.bPain119) Logger.WriteLog("GenerateXML : Is pain.001.001.09", false);
            return GetXML();
        }

        /// <summary>
        /// Erstellt eine Sammelüberweisung
        /// </summary>
        /// <param name="IPZ">Bool (optional) für IPZ - Parameter</param>
        /// <returns>Die erzugte XML-Datei</returns>
        public String GenerateXMLSammel(String Version, Boolean IPZ = false)
        {
            // Same resolution of Kennung and version as GenerateXML(String), but without turning
            // logging on.
            mibelixGutLastKennung eKenn = mibelixGutLastKennung.mibelixParserGutschrift;
            mibelixXMLVersion      eXML = clsGlobal.GetXMLVersion(Version, ref eKenn);
            eGutLast = eKenn;
            return GenerateXMLSammel(mibelixXMLFormat.standard, eXML, IPZ);
        }
        
        /// <summary>
        /// Erstellt eine Sammelüberweisung
        /// </summary>
        /// <param name="Format">XML-Format</param>
        /// <param name="Version">Pain-Version</param>
        /// <param name="IPZ">Bool (optional) für IPZ - Parameter</param>
        /// <returns>Die erzugte XML-Datei</returns>
        public String GenerateXMLSammel(mibelixXMLFormat Format, mibelixXMLVersion Version, Boolean IPZ = false)
        {
            // Unlike GenerateXML, this overload neither resets mbHKIPT nor derives IPZ from the
            // first order's Kennung. A previous GenerateXML call on the same instance therefore
            // still affects the date branch.
            mbSammel    = true;
            mbIPZ       = IPZ;
            xmlFormat   = Format;
            xmlVersion  = Version;
            bUmlaute    = ( (Int32)Version > 6 );
            return GetXML();
        }

        /// <summary>
        /// Parst den XML-Code in die einzelnen Aufträge
        /// </summary>
        /// <param name="sXML">der zu parsende SEPA-Code</param>
        /// <returns>TRUE, wenn alles ok, False wenn fehler</returns>
        public Boolean Parse(String sXML, Boolean bVerbose = true)
        {
            IEnumerable<XElement> payTypeInfos;

            try
            {
                // A null sXML throws here. The catch below then shows a message or rethrows,
                // depending on bVerbose.
                Logger.WriteLog("Parse XML mit Laenge: " + sXML.Length.ToString(), false);
                // The decoded text is what gets parsed, and the sub-parsers store it in every
                // order's XML property.
                sXML     = clsGlobal.DecodeText(sXML);
                sepaDoc  = XDocument.Parse(sXML);

                // The query is lazy: Count() and ElementAt each enumerate the descendants again.
                // Only the first PmtMtd in the document decides the type for the whole file.
                payTypeInfos    = (from payType in sepaDoc.Descendants()
                                   where payType.Name.LocalName == "PmtMtd"
                                   select payType);

                // With no PmtMtd element the method returns false and the lists stay unchanged.
                if (payTypeInfos.Count() == 0)
                    return false;


                // eGutLast is set before the walk so the stored orders go into the matching list
                // and GetAuftragData skips the mandate fields.
                if (payTypeInfos.ElementAt(0).Value == "TRF") 
                {
                   
                    Logger.WriteLog("Parse XML Gutschrift ", false);
                    eGutLast      = mibelixGutLastKennung.mibelixParserGutschrift;
                    return        ParseUeberweisung(sXML); 
                }
                else if (payTypeInfos.ElementAt(0).Value == "DD") 
                {
                    Logger.WriteLog("Parse XML Lastschrift: ", false);
                    eGutLast      = mibelixGutLastKennung.mibelixParserLastschrift;
                    return        ParseLastschrift(sXML); 
                }

                // Any PmtMtd value other than TRF or DD ends the parse with false.
                return false;


            }
            catch (Exception ex)
            {
                // Both sub-parsers catch and log their own exceptions, so this handler mainly sees
                // failures from DecodeText, XDocument.Parse and the query. Verbose mode shows the
                // text and returns false; otherwise throw rethrows the original exception with its
                // stack.
                if (bVerbose)
                {
                    MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "Parser: ParseXML", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                else throw;
            }
        }

        #endregion Import/Export

        #region XML-Parser

        /// <summary>
        /// Walks every element of sepaDoc in document order as a small state machine. Block-level
        /// tags fill the pending order and account, and each CdtTrfTxInf completes the pending
        /// order, stores it and starts the next one. Existing list entries are not cleared, so a
        /// second parse appends to the first.
        /// </summary>
        private Boolean ParseUeberweisung(String sXML)
        {
            MibelixAuftrag auftrag                          = new MibelixAuftrag();
            MibelixKonto mibelixKonto                           = new MibelixKonto();
            Int32   iAnzahlAuftraege                    = 0;
            Double  dTotal                              = 0.0d, dBetrag = 0;
            String  sSequenceZahlung                    = "";
            String  sSequenceTyp                        = "";
            Boolean bHasBLZ                             = false;
            Boolean bHasIBAN                            = false;
            String  sElementName                        = "";
            String  sAuftragGeber                       = "";

            // default Kennung festlegen, sollte nicht passieren, wird hier aber standardmässig auf Überweisung gesetzt 
            auftrag.Kennung                 = "Überweisung";
            auftrag.XML                     = sXML;

            try
            {
                foreach (XElement element in sepaDoc.Descendants())
                {
                    xNS              = sepaDoc.Root.Name.Namespace;
                    // Tags are matched by LocalName, so the same switch handles any pain
                    // namespace. Tags not listed in the switch, including those inside
                    // transactions, are ignored here and read later by GetAuftragData.
                    sElementName     = element.Name.LocalName;

                    switch (sElementName)
                    {
                        case "NbOfTxs":
                            // Each NbOfTxs occurrence is checked, in GrpHdr and in every PmtInf. A
                            // zero ends the parse with false but keeps the orders stored so far.
                            // Values above Int16.MaxValue throw OverflowException, and the catch
                            // turns that into false.
                            iAnzahlAuftraege = Convert.ToInt16(element.Value.ToString());
                            if (iAnzahlAuftraege == 0) return false;
                         break;

                        case "PmtInf":
                        break;

                        case "BtchBookg":
                            // Only the exact text "true" sets the flag; "1" or "TRUE" count as
                            // false.
                            if (element.Value == "true")  auftrag.BtchBookg = true; else auftrag.BtchBookg = false;
                        break;

                        case "PmtTpInf":
                            // GetInnerText returns the first Cd below PmtTpInf, normally the
                            // service level. For example, Cd "SEPA" gives InstantPayment false,
                            // "INST" gives true, and any other code ends the parse with false.
                            sSequenceZahlung = GetInnerText(element, "Cd");
                            if (sSequenceZahlung != "SEPA" && sSequenceZahlung != "CORE" && sSequenceZahlung != "INST") return false;
                            auftrag.InstantPayment = ( sSequenceZahlung == "INST" );
                            break;

                        case "SeqTp":
                            // The last SeqTp seen is applied to every order stored afterwards.
                            sSequenceTyp = element.Value;
                        break;

                        case "ReqdExctnDt":
                            // Hyphens are removed and anything from a T onwards is cut, so a value
                            // of the form YYYY-MM-DDThh:mm:ss becomes YYYYMMDD. When the date sits
                            // in a Dt child, element.Value returns the child's text, so both
                            // layouts give the same string.
                            auftrag.AusfDatum = element.Value.Replace("-", "");
                            Int32 iPos        = auftrag.AusfDatum.IndexOf("T");
                            if (iPos > 0) {  auftrag.AusfDatum = auftrag.AusfDatum.Substring(0, iPos); }
                        break;

                        case "Dbtr":
                            // element.Value joins all text below Dbtr, so a debtor with a postal
                            // address yields the name followed by the address text. sAuftragGeber
                            // keeps a copy for the orders that follow.
                            auftrag.AuftragGeber = element.Value;
                            sAuftragGeber        = element.Value;
                        break;

                        case "DbtrAcct":
                            // A new account object starts only when its other half has not been
                            // seen yet. IBAN and BIC of one block then share one MibelixKonto,
                            // whichever comes first. Once orders exist, a new account also raises
                            // mDateiNr, so each ordering account gets its own file number.
                            if (!bHasBLZ)
                            {
                                mibelixKonto   = new MibelixKonto();
                                // Trace for two payment blocks: the first DbtrAcct finds an empty
                                // list and leaves mDateiNr at 0, and the first stored order raises
                                // it to 1. Once orders exist, the second block's DbtrAcct raises
                                // it to 2 for that block.
                                if (m_Auftraege[ (Int32)eGutLast ].Count > 0) mDateiNr++;
                            }
                            // The first IBAN below DbtrAcct, or an empty string when there is
                            // none.
                            mibelixKonto.IBAN = GetInnerText(element, "IBAN");
                            bHasIBAN      = true;
                        break;

                        case "DbtrAgt":
                            if (!bHasIBAN)
                            {
                                mibelixKonto   = new MibelixKonto();
                                if (m_Auftraege[ (Int32)eGutLast ].Count > 0) mDateiNr++;
                            }
                            mibelixKonto.BIC  = GetInnerText(element, "BIC");
                            // BIC is read first for older schemas and BICFI as the fallback for
                            // newer ones. The literal NOTPROVIDED is stored as an empty string.
                            if (mibelixKonto.BIC == "") mibelixKonto.BIC = GetInnerText(element, "BICFI");
                            if (mibelixKonto.BIC == "NOTPROVIDED") mibelixKonto.BIC = "";
                            bHasBLZ       = true;
                        break;

                        case "PmtInfId":
                            auftrag.PmtInfId  = element.Value;
                        break;

                        case "MsgId":
                            // MsgId starts a fresh pending order and discards the previous one.
                            // Because the carried-over orders below do not copy MsgId, only the
                            // first stored order holds it, and GetSEPAMessageID reads exactly that
                            // order when the list is written again.
                            auftrag           = new MibelixAuftrag();
                            auftrag.MsgId     = element.Value;

                            // default Kennung festlegen, sollte nicht passieren, wird hier aber standardmässig auf Überweisung gesetzt 
                            auftrag.Kennung   = "Überweisung";
                            auftrag.XML       = sXML;
                        break;

                        case "CdtTrfTxInf":
                            // GetAuftragData reads amount, counterparty and text from the
                            // transaction subtree. The amount is stored with a comma as the
                            // decimal separator before BetragWert converts it.
                            GetAuftragData(element, auftrag);
                            dBetrag = MibelixProcs.BetragWert(auftrag.Betrag.Wert);

                            // A skipped transaction leaves its data in the pending order, where
                            // the next transaction overwrites it. The account flags are not reset
                            // in that case, so the block's account stays in use.
                            if (dBetrag > 0 || mCheck)
                            {
                                dTotal               += dBetrag;
                                auftrag.Konto         = mibelixKonto;
                                // mDateiNr is raised to at least 1, so a file with a single
                                // account numbers its orders from 1.
                                if (mDateiNr          < 1) mDateiNr = 1;
                                auftrag.DateiNr       = mDateiNr;
                                auftrag.SequenceTyp   = sSequenceTyp;
                                m_Auftraege[ (Int32)eGutLast ].Add(auftrag);

                                // The next pending order inherits the block-level values, so
                                // further transactions in the same PmtInf keep date, debtor,
                                // PmtInfId, batch flag and instant flag. MsgId is not inherited.
                                MibelixAuftrag vorher = auftrag;
                                auftrag               = new MibelixAuftrag();
                                auftrag.AusfDatum     = vorher.AusfDatum;
                                auftrag.AuftragGeber  = sAuftragGeber;
                                auftrag.PmtInfId      = vorher.PmtInfId;
                                auftrag.BtchBookg     = vorher.BtchBookg;
                                auftrag.InstantPayment = vorher.InstantPayment;
                                // default Kennung festlegen, sollte nicht passieren, wird hier aber standardmässig auf Überweisung gesetzt 
                                auftrag.Kennung       = "Überweisung";
                                auftrag.XML           = sXML;

                                // Both flags are reset only after an order has been stored. The
                                // next DbtrAcct/DbtrAgt pair then opens a fresh account, while the
                                // following transactions of the same block keep sharing
                                // mibelixKonto.
                                bHasBLZ               = false;
                                bHasIBAN              = false;
                            }
                        break;
                    }
                }
            }
            catch( Exception e )
            {
                // The log names the element being processed when the exception occurred. Orders
                // stored before the failure remain in the list.
                Logger.WriteLog("ParseUeberweisung : " + sElementName + "\r\n" + e.ToString(), false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Direct-debit counterpart of ParseUeberweisung. Each PmtInf starts a fresh order carrying
        /// the saved MsgId, the creditor ID is tracked in mGID, and only the service level SEPA is
        /// accepted. The walk, account sharing and carry-over of block values otherwise follow the
        /// same pattern.
        /// </summary>
        private Boolean ParseLastschrift(String sXML)
        {
            MibelixAuftrag auftrag                          = new MibelixAuftrag();
            MibelixKonto mibelixKonto                           = new MibelixKonto();
            Int32   iAnzahlAuftraege                    = 0;
            Double  dTotal                              = 0.0d, dBetrag = 0;
            String  sSequenceZahlung                    = "";
            String  sSequenceTyp                        = "";
            String  sLastschriftTyp                     = "";
            Boolean bHasBLZ                             = false;
            Boolean bHasIBAN                            = false;
            Boolean bHasPmtInf                          = false;
            String  sMsgId                              = "";
            String  sEName                              = "";

            auftrag.Kennung                 = "Lastschrift";
            auftrag.XML                     = sXML;

            try
            {
                // Clearing mGID keeps a creditor ID from an earlier file out of this file's
                // orders.
                mGID               = "";
                eGutLast           = mibelixGutLastKennung.mibelixParserLastschrift;
                // xNS is taken once from the root, because clsGlobal.GetGlaubigerID needs it to
                // find elements inside CdtrSchmeId.
                xNS                = sepaDoc.Root.Name.Namespace;

                foreach (XElement element in sepaDoc.Descendants())
                {
                    sEName = element.Name.LocalName;

                    switch (sEName)
                    {
                        case "NbOfTxs":
                            iAnzahlAuftraege = Convert.ToInt16(element.Value.ToString());
                            if (iAnzahlAuftraege == 0) return false;
                        break;

                        case "PmtInf":
                            // Values gathered before this PmtInf are dropped. The new order
                            // carries the document's MsgId and marks the block so that its
                            // PmtTpInf can raise the file number.
                            auftrag        = new MibelixAuftrag();
                            auftrag.Kennung = "Lastschrift";
                            auftrag.XML = sXML;
                            auftrag.MsgId  = sMsgId;
                            bHasPmtInf     = true;
                        break;

                        case "BtchBookg":
                            if (element.Value == "true") auftrag.BtchBookg = true; else auftrag.BtchBookg = false;
                        break;

                        case "PmtTpInf":
                            // The first PmtTpInf after a PmtInf raises mDateiNr once and clears
                            // the mark. CdtrAcct and CdtrAgt can raise it again when orders
                            // already exist, so both paths add to the count.
                            if (bHasPmtInf) mDateiNr++;
                            bHasPmtInf  = false;
                            sSequenceZahlung = GetInnerText(element, "Cd");
                            // Unlike the transfer parser, only the first Cd value "SEPA" is
                            // accepted here; "CORE" or "INST" at that position end the parse with
                            // false.
                            if (sSequenceZahlung != "SEPA") return false;
                            // Only direct children of PmtTpInf are searched. The Cd inside
                            // LclInstrm, for example CORE or B2B, becomes the AuftragTyp of every
                            // order stored afterwards.
                            foreach (XElement elementPmt in element.Elements())
                            {
                                if (elementPmt.Name.LocalName == "LclInstrm")
                                {
                                    sLastschriftTyp = GetInnerText(elementPmt, "Cd");
                                    break;
                                }
                            }
                        break;

                        case "SeqTp":
                            sSequenceTyp = element.Value;
                        break;

                        case "ReqdColltnDt":
                            // Only hyphens are removed here; unlike ReqdExctnDt, no time part is
                            // cut.
                            auftrag.AusfDatum = element.Value.Replace("-", "");
                        break;


                        case "Cdtr":
                            // As with Dbtr in the transfer parser, element.Value joins all text
                            // below Cdtr, including any address lines.
                            auftrag.AuftragGeber = element.Value;
                        break;

                        case "CdtrAcct":
                            if (!bHasBLZ)
                            {
                                mibelixKonto   = new MibelixKonto();
                                if (m_Auftraege[ (Int32)eGutLast ].Count > 0) mDateiNr++;
                            }
                            mibelixKonto.IBAN = GetInnerText(element, "IBAN");
                            bHasIBAN      = true;
                        break;

                        case "CdtrAgt":
                            if (!bHasIBAN)
                            {
                                mibelixKonto   = new MibelixKonto();
                                if (m_Auftraege[ (Int32)eGutLast ].Count > 0) mDateiNr++;
                            }
                            mibelixKonto.BIC  = GetInnerText(element, "BIC");
                            if (mibelixKonto.BIC == "") mibelixKonto.BIC = GetInnerText(element, "BICFI");

                            if (mibelixKonto.BIC == "NOTPROVIDED") mibelixKonto.BIC = "";
                            
                            bHasBLZ       = true;
                        break;

                        case "PmtInfId":
                            auftrag.PmtInfId  = element.Value;
                        break;

                        case "MsgId":
                            // The MsgId reaches only orders created at a later PmtInf, which works
                            // because GrpHdr precedes the payment blocks.
                            sMsgId = element.Value;
                        break;

                        case "CdtrSchmeId":
                            // Block-level creditor ID. A transaction carrying its own ID overrides
                            // it in GetAuftragData, and that value stays in mGID for the following
                            // transactions.
                            mGID = clsGlobal.GetGlaubigerID(element, xNS);
                        break;

                        case "DrctDbtTxInf":
                            GetAuftragData(element, auftrag);
                            dBetrag = MibelixProcs.BetragWert(auftrag.Betrag.Wert);

                            if (dBetrag > 0 || mCheck)
                            {
                                dTotal               += dBetrag;
                                auftrag.Konto         = mibelixKonto;
                                // This branch runs only when no PmtTpInf has raised the counter
                                // yet; it clears the block mark so the first stored order gets
                                // number 1.
                                if (mDateiNr          < 1) 
                                {
                                    bHasPmtInf          = false;
                                    mDateiNr            = 1;
                                }
                                auftrag.DateiNr       = mDateiNr;
                                auftrag.SequenceTyp   = sSequenceTyp;
                                auftrag.AuftragTyp    = sLastschriftTyp;
                                m_Auftraege[ (Int32)eGutLast ].Add(auftrag);

                                MibelixAuftrag vorher = auftrag;
                                auftrag               = new MibelixAuftrag();
                                auftrag.AusfDatum     = vorher.AusfDatum;
                                // The creditor name comes from the previous order. MsgId and
                                // InstantPayment are not carried over, so later orders in the
                                // block have an empty MsgId.
                                auftrag.AuftragGeber  = vorher.AuftragGeber;
                                auftrag.PmtInfId      = vorher.PmtInfId;
                                auftrag.BtchBookg     = vorher.BtchBookg;
                                auftrag.Kennung       = "Lastschrift";
                                auftrag.XML           = sXML;

                                bHasBLZ     = false;
                                bHasIBAN    = false;
                            }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLog("ParseLastschrift : " + sEName + "\r\n" + e.ToString(), false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Searches only below element, in document order, and returns the text of the first
        /// descendant with the given local name, or an empty string. For example, "Nm" inside a
        /// transaction returns whichever party's name comes first in that subtree.
        /// </summary>
        private String GetInnerText(XElement element, String sTag)
        {
            String sValue = "";

            foreach (XElement subElements in element.Descendants() )
            {
                if (subElements.Name.LocalName == sTag)
                {
                    sValue = subElements.Value;
                    return sValue;
                }
            }
            return sValue;
        }

        private void GetAuftragData(XElement element, MibelixAuftrag auftrag)
        {
            // The dot becomes a comma, so "123.45" is stored as "123,45". The currency is set to
            // EUR regardless of the Ccy attribute.
            auftrag.Betrag.Wert      = GetInnerText(element, "InstdAmt").Replace(".",",");
            auftrag.Betrag.Waehrung  = "EUR";

            // Mandate reference, signature date without hyphens, and creditor ID are read only for
            // direct debits. A non-empty per-transaction creditor ID replaces mGID for this and
            // all later orders.
            if (eGutLast == mibelixGutLastKennung.mibelixParserLastschrift)
            {
                auftrag.Mandatsref   = GetInnerText(element, "MndtId");
                auftrag.DtOfSgntr    = GetInnerText(element, "DtOfSgntr").Replace("-", "");
                String sGID          = clsGlobal.GetGlaubigerID(element, xNS);
                if (sGID != "" ) mGID = sGID;

                auftrag.GläubigerID  = mGID;
            }

            // The first BIC in the transaction, falling back to BICFI. In a direct debit this is
            // usually the debtor's agent, in a transfer the creditor's agent.
            auftrag.GegenKonto.BIC                  = GetInnerText(element, "BIC");             
            if (auftrag.GegenKonto.BIC == "") auftrag.GegenKonto.BIC = GetInnerText(element, "BICFI");
            // The first Nm below the transaction becomes Empfaenger, so its value depends on which
            // party element comes first in the subtree.
            auftrag.Empfaenger                      = GetInnerText(element, "Nm");
            auftrag.GegenKonto.IBAN                 = GetInnerText(element, "IBAN");
            // Only the first Ustrd text is read; further Ustrd lines are ignored.
            auftrag.Verwendungszweck                = GetInnerText(element, "Ustrd");
            auftrag.PurposeCode                     = GetInnerText(element, "Purp");
            auftrag.EndToEndID                      = GetInnerText(element, "EndToEndId");
            auftrag.Land                            = GetInnerText(element, "Ctry");
            // Without an AdrLine the structured street, postcode and town are read. With an
            // AdrLine only Strasse is set from the first AdrLine.
            if (String.IsNullOrEmpty(GetInnerText(element, "AdrLine")))
            {
                auftrag.Strasse                     = GetInnerText(element, "StrtNm");
                auftrag.PLZ                         = GetInnerText(element, "PstCd");
                auftrag.Stadt                       = GetInnerText(element, "TwnNm");
            }
            else
            {
                auftrag.Strasse                     = GetInnerText(element, "AdrLine");
                auftrag.Strasse                     = GetInnerText(element, "AdrLine");
            }
        }

        #endregion XML-Parser

        #region XML-Builder

        #region General

        /// <summary>
        /// For direct debits whose orders were added at index 0, for example through Add with the
        /// default Kennung, the list is moved to index 1. Index 0 is tested first, so when both
        /// lists hold orders only the credit-transfer list is written. With both lists empty the
        /// result is an empty string.
        /// </summary>
        private string GetXML()
        {
            if (eGutLast == mibelixGutLastKennung.mibelixParserLastschrift)
            {
                if (m_Auftraege[1].Count == 0 && m_Auftraege[0].Count > 0)
                {
                    m_Auftraege[1]  = m_Auftraege[0];
                    m_Auftraege[0]  = new List<MibelixAuftrag>();
                }
            }

            // bDtTm is cleared for each build; only the anlage_3_3_7 builders set it again.
            bDtTm = false;
            if (m_Auftraege[0].Count > 0) 
                return getXMLGut();
            else if (m_Auftraege[1].Count > 0) 
                return GetXMLLast();    
            else
                return "";
        }

        #endregion General

        #region Gutschriften

        private string getXMLGut()
        {
            // Forcing eGutLast makes the builder and every part method read the credit-transfer
            // list, and it stays set after the call returns.
            eGutLast = mibelixGutLastKennung.mibelixParserGutschrift;

            switch (xmlFormat)
            {
                case mibelixXMLFormat.standard:
                    // Versions anlage_3_2_6 to anlage_3_2_9 share one builder. Any version without
                    // a case falls through to the log line and an empty result.
                    switch (xmlVersion)
                    {
                        case mibelixXMLVersion.anlage_3_2_3:
                            return getXMLGut_Standard_323();
                        case mibelixXMLVersion.anlage_3_2_4:
                            return getXMLGut_Standard_324();
                        case mibelixXMLVersion.anlage_3_2_5:
                            return getXMLGut_Standard_325();
                        case mibelixXMLVersion.anlage_3_2_6:
                        case mibelixXMLVersion.anlage_3_2_7:
                        case mibelixXMLVersion.anlage_3_2_8:
                        case mibelixXMLVersion.anlage_3_2_9:
                            return getXMLGut_Standard_326();
                        case mibelixXMLVersion.anlage_3_3_0:
                            return getXMLGut_Standard_330();
                        case mibelixXMLVersion.anlage_3_3_1:
                            return getXMLGut_Standard_331();
                        case mibelixXMLVersion.anlage_3_3_7:
                            return getXMLGut_Standard_337();
                    }
                    break;
            }
            Logger.WriteLog("getXMLGut: XML leer,  Format = " + xmlFormat.ToString() + ", Version = " + xmlVersion.ToString(), false);
            return "";
        }

        /// <summary>
        /// Every credit-transfer builder follows these steps: sum the amounts, create the root in
        /// the target namespace, get the message ID, append GrpHdr and one PmtInf built from the
        /// first order, then add one CdtTrfTxInf per order. Any exception, including an empty list
        /// at the [0] access, returns an empty string.
        /// </summary>
        private String getXMLGut_Standard_323()
        {
            Int32 iAnzahl   = m_Auftraege[ (Int32)eGutLast ].Count();
            Double dTotal   = 0.0;

            try
            {
                // The first order supplies MsgId, PmtInfId, debtor name, account, date and batch
                // flag for the whole file; the other orders contribute only transaction data.
                aktAuftrag  = m_Auftraege[ (Int32)eGutLast ][0];

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    // Each order's amount string is converted with BetragWert and summed. The sum
                    // is rounded to two decimals and written as CtrlSum.
                    dTotal  += MibelixProcs.BetragWert(m_Auftraege[ (Int32)eGutLast ][i].Betrag.Wert);
                }
                dTotal      =  Math.Round(dTotal, 2);

                xNS         = XNamespace.Get("urn:sepade:xsd:pain.001.001.02");
                XNamespace xsi = XNamespace.Get(SEPA_XML_SCHEMA);

                // The root carries the default namespace, the xsi prefix and a schemaLocation
                // pairing the namespace with the matching XSD file name.
                this.sepaDoc = new XDocument(
                                        new XDeclaration("1.0", "UTF-8", null),
                                        new XElement(xNS + "Document",
                                             new XAttribute("xmlns", xNS),
                                             new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                             new XAttribute(xsi + "schemaLocation", "urn:sepade:xsd:pain.001.001.02 pain.001.001.02.xsd")
                                         )
                                     );
                String sMSGID = GetSEPAMessageID();
                // Older schemas wrap GrpHdr and PmtInf in an element named after the message. From
                // anlage_3_2_5 on the wrapper is CstmrCdtTrfInitn.
                var xE = new XElement(xNS + "pain.001.001.02");

                // GrpHdr must be appended before PmtInf, because the XML schema expects that
                // element order.
                GetSEPAHeader(xE, sMSGID, dTotal);
                xE.Add(AddAuftrageber(sMSGID, dTotal));
                sepaDoc.Root.Add(xE);
                // xE is re-pointed to the PmtInf just added, so the transaction loop writes inside
                // the payment block.
                xE = (XElement)xE.Element(xNS + "PmtInf");

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    aktAuftrag = m_Auftraege[ (Int32)eGutLast ][i];
                    xE.Add(AddPayment(sMSGID));
                }

            }
            catch
            {
                return "";
            }
            // XDocument.ToString leaves out the declaration, so it is added explicitly before the
            // whitespace-stripped body.
            return sepaDoc.Declaration.ToString() + Environment.NewLine + clsGlobal.RemoveWhitespace( sepaDoc.ToString() );
        }

        /// <summary>
        /// Same steps as the anlage_3_2_3 builder with a different namespace and schemaLocation.
        /// The wrapper element keeps the name pain.001.001.02.
        /// </summary>
        private String getXMLGut_Standard_324()
        {
            Int32 iAnzahl   = m_Auftraege[ (Int32)eGutLast ].Count();
            Double dTotal   = 0.0;

            try
            {
                aktAuftrag  = m_Auftraege[ (Int32)eGutLast ][0];

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    dTotal  += MibelixProcs.BetragWert(m_Auftraege[ (Int32)eGutLast ][i].Betrag.Wert);
                }
                dTotal      =  Math.Round(dTotal, 2);

                xNS         = XNamespace.Get("urn:swift:xsd:$pain.001.002.02");
                XNamespace xsi = XNamespace.Get(SEPA_XML_SCHEMA);
                
                this.sepaDoc = new XDocument(
                                        new XDeclaration("1.0", "UTF-8", null),
                                        new XElement(xNS + "Document",
                                             new XAttribute("xmlns", xNS),
                                             new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                             new XAttribute(xsi + "schemaLocation", "urn:swift:xsd:$pain.001.002.02 pain.001.002.02.xsd")
                                         )
                                     );

                String sMSGID = GetSEPAMessageID();
                var xE = new XElement(xNS + "pain.001.001.02");
                GetSEPAHeader(xE, sMSGID, dTotal);
                xE.Add(AddAuftrageber(sMSGID, dTotal));
                sepaDoc.Root.Add(xE);
                xE = (XElement)xE.Element(xNS + "PmtInf");

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    aktAuftrag = m_Auftraege[ (Int32)eGutLast ][i];
                    xE.Add(AddPayment(sMSGID));
                }

            }
            catch
            {
                return "";
            }
            return sepaDoc.Declaration.ToString() + Environment.NewLine + clsGlobal.RemoveWhitespace(sepaDoc.ToString());
        }

        /// <summary>
        /// From this version on, the wrapper is CstmrCdtTrfInitn and AddAuftrageber is called with
        /// bNbOfTxs, so PmtInf repeats NbOfTxs and CtrlSum. Because there is one PmtInf, both equal
        /// the header values.
        /// </summary>
        private String getXMLGut_Standard_325()
        {
            Int32 iAnzahl   = m_Auftraege[ (Int32)eGutLast ].Count();
            Double dTotal   = 0.0;

            try
            {
                aktAuftrag  = m_Auftraege[ (Int32)eGutLast ][0];

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    dTotal  += MibelixProcs.BetragWert(m_Auftraege[ (Int32)eGutLast ][i].Betrag.Wert);
                }
                dTotal      =  Math.Round(dTotal, 2);

                xNS            = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.001.002.03");
                XNamespace xsi = XNamespace.Get(SEPA_XML_SCHEMA);

                this.sepaDoc = new XDocument(
                                        new XDeclaration("1.0", "UTF-8", null),
                                        new XElement(xNS + "Document",
                                             new XAttribute("xmlns", xNS),
                                             new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                             new XAttribute(xsi + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.001.002.03 pain.001.002.03.xsd")
                                         )
                                     );

                String sMSGID = GetSEPAMessageID();
                var xE = new XElement(xNS + "CstmrCdtTrfInitn");
                GetSEPAHeader(xE, sMSGID, dTotal);
                xE.Add(AddAuftrageber(sMSGID, dTotal, true));
                sepaDoc.Root.Add(xE);
                xE = (XElement)xE.Element(xNS + "PmtInf");

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    aktAuftrag = m_Auftraege[ (Int32)eGutLast ][i];
                    xE.Add(AddPayment(sMSGID));
                }

            }
            catch
            {
                return "";
            }
            return sepaDoc.Declaration.ToString() + Environment.NewLine + clsGlobal.RemoveWhitespace(sepaDoc.ToString());
        }

        /// <summary>
        /// Used for anlage_3_2_6 to anlage_3_2_9; same structure as the previous builder in the
        /// pain.001.003.03 namespace.
        /// </summary>
        private String getXMLGut_Standard_326()
        {
            Int32 iAnzahl = m_Auftraege[(Int32)eGutLast].Count();
            Double dTotal = 0.0;

            try
            {
                aktAuftrag = m_Auftraege[(Int32)eGutLast][0];

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    dTotal += MibelixProcs.BetragWert(m_Auftraege[(Int32)eGutLast][i].Betrag.Wert);
                }
                dTotal = Math.Round(dTotal, 2);

                xNS = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.001.003.03");
                XNamespace xsi = XNamespace.Get(SEPA_XML_SCHEMA);

                this.sepaDoc = new XDocument(
                                        new XDeclaration("1.0", "UTF-8", null),
                                        new XElement(xNS + "Document",
                                             new XAttribute("xmlns", xNS),
                                             new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                             new XAttribute(xsi + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.001.003.03 pain.001.003.03.xsd")
                                         )
                                     );

                String sMSGID = GetSEPAMessageID();
                var xE = new XElement(xNS + "CstmrCdtTrfInitn");
                GetSEPAHeader(xE, sMSGID, dTotal);
                xE.Add(AddAuftrageber(sMSGID, dTotal, true));
                sepaDoc.Root.Add(xE);
                xE = (XElement)xE.Element(xNS + "PmtInf");

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    aktAuftrag = m_Auftraege[(Int32)eGutLast][i];
                    xE.Add(AddPayment(sMSGID));
                }

            }
            catch
            {
                return "";
            }
            return sepaDoc.Declaration.ToString() + Environment.NewLine + clsGlobal.RemoveWhitespace(sepaDoc.ToString());
        }


        /// <summary>
        /// Builds the pain.001.001.03 layout and returns the SEPA_DECLARATION text instead of the
        /// declaration stored in sepaDoc.
        /// </summary>
        private String getXMLGut_Standard_330()
        {
            Int32 iAnzahl   = m_Auftraege[ (Int32)eGutLast ].Count();
            Double dTotal   = 0.0;

            try
            {
                aktAuftrag  = m_Auftraege[ (Int32)eGutLast ][0];

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    dTotal  += MibelixProcs.BetragWert(m_Auftraege[ (Int32)eGutLast ][i].Betrag.Wert);
                }
                dTotal      =  Math.Round(dTotal, 2);

                xNS         = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                XNamespace xsi = XNamespace.Get(SEPA_XML_SCHEMA);
                this.sepaDoc = new XDocument(
                                        new XDeclaration("1.0", "UTF-8", null),
                                        new XElement(xNS + "Document",
                                             new XAttribute("xmlns", xNS),
                                             new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                             new XAttribute(xsi + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03 pain.001.001.03.xsd")
                                         )
                                     );

                String sMSGID = GetSEPAMessageID();
                var xE = new XElement(xNS + "CstmrCdtTrfInitn");
                GetSEPAHeader(xE, sMSGID, dTotal);
                xE.Add(AddAuftrageber(sMSGID, dTotal, true));
                sepaDoc.Root.Add(xE);
                xE = (XElement)xE.Element(xNS + "PmtInf");

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    aktAuftrag = m_Auftraege[ (Int32)eGutLast ][i];
                    xE.Add(AddPayment(sMSGID));
                }

            }
            catch (Exception e)
            {
                Logger.WriteLog("getXMLGut_Standard_331: \r\n" + e.ToString(), false);
                return "";
            }
            return SEPA_DECLARATION + Environment.NewLine + clsGlobal.RemoveWhitespace(sepaDoc.ToString());
        }

        /// <summary>
        /// Same namespace and structure as the anlage_3_3_0 builder. The two produce identical
        /// output for identical input.
        /// </summary>
        private String getXMLGut_Standard_331()
        {
            Int32 iAnzahl = m_Auftraege[(Int32)eGutLast].Count();
            Double dTotal = 0.0;

            try
            {
                aktAuftrag = m_Auftraege[(Int32)eGutLast][0];

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    dTotal += MibelixProcs.BetragWert(m_Auftraege[(Int32)eGutLast][i].Betrag.Wert);
                }
                dTotal    = Math.Round(dTotal, 2);

                xNS       = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
                XNamespace xsi = XNamespace.Get(SEPA_XML_SCHEMA);

                this.sepaDoc = new XDocument(
                                        new XDeclaration("1.0", "UTF-8", null),
                                        new XElement(xNS + "Document",
                                             new XAttribute("xmlns", xNS),
                                             new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                             new XAttribute(xsi + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03 pain.001.001.03.xsd")
                                         )
                                     );

                String sMSGID = GetSEPAMessageID();
                var xE = new XElement(xNS + "CstmrCdtTrfInitn");
                GetSEPAHeader(xE, sMSGID, dTotal);
                xE.Add(AddAuftrageber(sMSGID, dTotal, true));
                sepaDoc.Root.Add(xE);
                xE = (XElement)xE.Element(xNS + "PmtInf");

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    aktAuftrag = m_Auftraege[(Int32)eGutLast][i];
                    xE.Add(AddPayment(sMSGID));
                }

            }
            catch( Exception e )
            {
                Logger.WriteLog("getXMLGut_Standard_331: \r\n" + e.ToString(), false);
                return "";
            }
            return SEPA_DECLARATION + Environment.NewLine + clsGlobal.RemoveWhitespace(sepaDoc.ToString());
        }

        /// <summary>
        /// bDtTm is set before building, so AddAuftrageber wraps the execution date in Dt. The
        /// version checks in the part methods switch BIC to BICFI for this layout.
        /// </summary>
        private String getXMLGut_Standard_337()
        {
            Int32 iAnzahl = m_Auftraege[(Int32)eGutLast].Count();
            Double dTotal = 0.0;
            bDtTm = true;

            try
            {
                aktAuftrag = m_Auftraege[(Int32)eGutLast][0];

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    dTotal += MibelixProcs.BetragWert(m_Auftraege[(Int32)eGutLast][i].Betrag.Wert);
                }
                dTotal = Math.Round(dTotal, 2);

                xNS = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.001.001.09");
                XNamespace xsi = XNamespace.Get(SEPA_XML_SCHEMA);

                this.sepaDoc = new XDocument(
                                        new XDeclaration("1.0", "UTF-8", null),
                                        new XElement(xNS + "Document",
                                             new XAttribute("xmlns", xNS),
                                             new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                             new XAttribute(xsi + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09 pain.001.001.09.xsd")
                                         )
                                     );

                String sMSGID = GetSEPAMessageID();
                var xE = new XElement(xNS + "CstmrCdtTrfInitn");
                GetSEPAHeader(xE, sMSGID, dTotal);
                xE.Add(AddAuftrageber(sMSGID, dTotal, true));
                sepaDoc.Root.Add(xE);
                xE = (XElement)xE.Element(xNS + "PmtInf");

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    aktAuftrag = m_Auftraege[(Int32)eGutLast][i];
                    xE.Add(AddPayment(sMSGID));
                }

            }
            catch (Exception e)
            {
                Logger.WriteLog("getXMLGut_Standard_337: \r\n" + e.ToString(), false);
                return "";
            }
            return SEPA_DECLARATION + Environment.NewLine + clsGlobal.RemoveWhitespace(sepaDoc.ToString());
        }
        #endregion Gutschriften

        #region Lastschriften

        private string GetXMLLast()
        {
            // Forcing eGutLast makes the builders read the direct-debit list. As with getXMLGut,
            // an unknown format or version returns an empty string.
            eGutLast = mibelixGutLastKennung.mibelixParserLastschrift;

            switch (xmlFormat)
            {
                case mibelixXMLFormat.standard:
                    switch (xmlVersion)
                    {
                        case mibelixXMLVersion.anlage_3_2_3:
                            return GetXMLLast_Standard_323();
                        case mibelixXMLVersion.anlage_3_2_4:
                            return GetXMLLast_Standard_324();
                        case mibelixXMLVersion.anlage_3_2_5:
                            return GetXMLLast_Standard_325();
                        case mibelixXMLVersion.anlage_3_2_6:
                        case mibelixXMLVersion.anlage_3_2_7:
                        case mibelixXMLVersion.anlage_3_2_8:
                        case mibelixXMLVersion.anlage_3_2_9:
                            return GetXMLLast_Standard_326();
                        case mibelixXMLVersion.anlage_3_3_0:
                            return GetXMLLast_Standard_330();
                        case mibelixXMLVersion.anlage_3_3_1:
                            return GetXMLLast_Standard_331();
                        case mibelixXMLVersion.anlage_3_3_7:
                            return GetXMLLast_Standard_337();
                    }
                    break;
            }
            Logger.WriteLog("getXMLLast: XML leer,  Format = " + xmlFormat.ToString() + ", Version = " + xmlVersion.ToString(), false);
            return "";
        }

        /// <summary>
        /// Direct-debit builders follow the credit-transfer steps with AddAuftrageberLast and a
        /// DrctDbtTxInf per order. Unlike those, they return null on an exception, so callers of
        /// GenerateXML must handle both null and an empty string.
        /// </summary>
        private String GetXMLLast_Standard_323()
        {
            Int32 iAnzahl   = m_Auftraege[ (Int32)eGutLast ].Count();
            Double dTotal   = 0.0;

            try
            {
                aktAuftrag  = m_Auftraege[ (Int32)eGutLast ][0];

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    dTotal  += MibelixProcs.BetragWert(m_Auftraege[ (Int32)eGutLast ][i].Betrag.Wert);
                }
                dTotal      =  Math.Round(dTotal, 2);

                xNS         = XNamespace.Get("urn:sepade:xsd:pain.008.001.01");
                XNamespace xsi = XNamespace.Get(SEPA_XML_SCHEMA);
                sepaDoc = new XDocument(
                                        new XDeclaration("1.0", "UTF-8", null),
                                        new XElement(xNS + "Document",
                                             new XAttribute("xmlns", xNS),
                                             new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                             new XAttribute(xsi + "schemaLocation", "urn:sepade:xsd:pain.008.001.01 pain.008.001.01.xsd"),
                                             new XElement(xNS + "pain.008.001.01")
                                         )
                                     );

                String sMSGID = GetSEPAMessageID();

                // Here the wrapper is created inside the document constructor and fetched from the
                // root instead of being added afterwards.
                var xE = sepaDoc.Root.Element(xNS + "pain.008.001.01");
                GetSEPAHeader(xE, sMSGID, dTotal);
                xE.Add(AddAuftrageberLast(sMSGID, dTotal));

                xE = (XElement)xE.Element(xNS + "PmtInf");

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    aktAuftrag = m_Auftraege[ (Int32)eGutLast ][i];
                    xE.Add(AddPaymentLast(sMSGID));
                }

            }
            catch
            {
                return null;
            }
            // This version returns the document text without a declaration and without
            // RemoveWhitespace.
            return sepaDoc.ToString();
        }

        /// <summary>
        /// Same as the anlage_3_2_3 direct-debit builder with a different namespace and
        /// schemaLocation. The wrapper element keeps the name pain.008.001.01.
        /// </summary>
        private String GetXMLLast_Standard_324()
        {
            Int32 iAnzahl   = m_Auftraege[ (Int32)eGutLast ].Count();
            Double dTotal   = 0.0;

            try
            {
                aktAuftrag  = m_Auftraege[ (Int32)eGutLast ][0];

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    dTotal  += MibelixProcs.BetragWert(m_Auftraege[ (Int32)eGutLast ][i].Betrag.Wert);
                }
                dTotal      =  Math.Round(dTotal, 2);

                xNS         = XNamespace.Get("urn:swift:xsd:$pain.008.002.01");
                XNamespace xsi = XNamespace.Get(SEPA_XML_SCHEMA);

                sepaDoc = new XDocument(
                                        new XDeclaration("1.0", "UTF-8", null),
                                        new XElement(xNS + "Document",
                                             new XAttribute("xmlns", xNS),
                                             new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                             new XAttribute(xsi + "schemaLocation", "urn:swift:xsd:$pain.008.002.01 pain.008.002.01.xsd"),
                                             new XElement(xNS + "pain.008.001.01")
                                         )
                                    );

                String sMSGID     = GetSEPAMessageID();

                var xE = sepaDoc.Root.Element(xNS + "pain.008.001.01");
                GetSEPAHeader(xE, sMSGID, dTotal);
                xE.Add(AddAuftrageberLast(sMSGID, dTotal));

                xE = (XElement)xE.Element(xNS + "PmtInf");

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    aktAuftrag = m_Auftraege[ (Int32)eGutLast ][i];
                    xE.Add(AddPaymentLast(sMSGID));
                }

            }
            catch
            {
                return null;
            }
            return sepaDoc.ToString();
        }

        /// <summary>
        /// From here on, the wrapper is CstmrDrctDbtInitn and the PmtInf block repeats NbOfTxs and
        /// CtrlSum. The output still has no declaration.
        /// </summary>
        private String GetXMLLast_Standard_325()
        {
            Int32 iAnzahl   = m_Auftraege[ (Int32)eGutLast ].Count();
            Double dTotal   = 0.0;

            try
            {
                aktAuftrag  = m_Auftraege[ (Int32)eGutLast ][0];

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    dTotal  += MibelixProcs.BetragWert(m_Auftraege[ (Int32)eGutLast ][i].Betrag.Wert);
                }
                dTotal      =  Math.Round(dTotal, 2);

                xNS         = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.008.002.02");
                XNamespace xsi = XNamespace.Get(SEPA_XML_SCHEMA);
                sepaDoc = new XDocument(
                                        new XDeclaration("1.0", "UTF-8", null),
                                        new XElement(xNS + "Document",
                                             new XAttribute("xmlns", xNS),
                                             new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                             new XAttribute(xsi + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.008.002.02 pain.008.002.02.xsd")
                                         )
                                     );

                String sMSGID = GetSEPAMessageID();

                var xE = new XElement(xNS + "CstmrDrctDbtInitn");
                GetSEPAHeader(xE, sMSGID, dTotal);
                xE.Add(AddAuftrageberLast(sMSGID, dTotal, true));
                sepaDoc.Root.Add(xE);

                xE = (XElement)xE.Element(xNS + "PmtInf");

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    aktAuftrag = m_Auftraege[ (Int32)eGutLast ][i];
                    xE.Add(AddPaymentLast(sMSGID));
                }

            }
            catch
            {
                return null;
            }
            return sepaDoc.ToString();
        }

        /// <summary>
        /// Used for anlage_3_2_6 to anlage_3_2_9, in the pain.008.003.02 namespace.
        /// </summary>
        private String GetXMLLast_Standard_326()
        {
            Int32 iAnzahl = m_Auftraege[(Int32)eGutLast].Count();
            Double dTotal = 0.0;

            try
            {
                aktAuftrag = m_Auftraege[(Int32)eGutLast][0];

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    dTotal += MibelixProcs.BetragWert(m_Auftraege[(Int32)eGutLast][i].Betrag.Wert);
                }
                dTotal = Math.Round(dTotal, 2);

                xNS = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.008.003.02");
                XNamespace xsi = XNamespace.Get(SEPA_XML_SCHEMA);
                sepaDoc = new XDocument(
                                        new XDeclaration("1.0", "UTF-8", null),
                                        new XElement(xNS + "Document",
                                             new XAttribute("xmlns", xNS),
                                             new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                             new XAttribute(xsi + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.008.003.02 pain.008.003.02.xsd")
                                         )
                                     );

                String sMSGID       = GetSEPAMessageID();
                var xE              = new XElement(xNS + "CstmrDrctDbtInitn");
                GetSEPAHeader(xE, sMSGID, dTotal);
                xE.Add(AddAuftrageberLast(sMSGID, dTotal, true));
                sepaDoc.Root.Add(xE);

                xE = (XElement)xE.Element(xNS + "PmtInf");

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    aktAuftrag = m_Auftraege[(Int32)eGutLast][i];
                    xE.Add(AddPaymentLast(sMSGID));
                }

            }
            catch(Exception e)
            {
                Logger.WriteLog("GetXMLLast_Standard_326\r\n" + e.ToString(), false);
                return null;
            }
            return sepaDoc.ToString();
        }

        /// <summary>
        /// First direct-debit builder whose output starts with SEPA_DECLARATION and has whitespace
        /// removed.
        /// </summary>
        private String GetXMLLast_Standard_330()
        {
            Int32 iAnzahl   = m_Auftraege[ (Int32)eGutLast ].Count();
            Double dTotal   = 0.0;

            try
            {
                aktAuftrag  = m_Auftraege[ (Int32)eGutLast ][0];

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    dTotal  += MibelixProcs.BetragWert(m_Auftraege[ (Int32)eGutLast ][i].Betrag.Wert);
                }
                dTotal      =  Math.Round(dTotal, 2);

                xNS         = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.008.001.02");
                XNamespace xsi = XNamespace.Get(SEPA_XML_SCHEMA);
                sepaDoc = new XDocument(
                                        new XDeclaration("1.0", "UTF-8", null),
                                        new XElement(xNS + "Document",
                                             new XAttribute("xmlns", xNS),
                                             new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                             new XAttribute(xsi + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02 pain.008.001.02.xsd")
                                         )
                                     );

                String sMSGID       =  GetSEPAMessageID();
                var xE              =  new XElement(xNS + "CstmrDrctDbtInitn");
                GetSEPAHeader(xE, sMSGID, dTotal);
                xE.Add(AddAuftrageberLast(sMSGID, dTotal, true));
                sepaDoc.Root.Add(xE);

                xE = (XElement)xE.Element(xNS + "PmtInf");

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    aktAuftrag = m_Auftraege[ (Int32)eGutLast ][i];
                    xE.Add(AddPaymentLast(sMSGID)); 
                }

            }
            catch( Exception e )
            {
                Logger.WriteLog("GetXMLLast_Standard_330\r\n" + e.ToString(), false);
                return null;
            }
            return SEPA_DECLARATION + Environment.NewLine + clsGlobal.RemoveWhitespace( sepaDoc.ToString() );
        }

        /// <summary>
        /// The standalone value given to XDeclaration does not reach the output, which starts with
        /// SEPA_DECLARATION. Transactions are written by AddPaymentLast3_1, which puts a creditor
        /// ID into each DrctDbtTx.
        /// </summary>
        private String GetXMLLast_Standard_331()
        {
            Int32   iAnzahl   = m_Auftraege[ (Int32)eGutLast ].Count();
            Double  dTotal    = 0.0;

            try
            {
                aktAuftrag  = m_Auftraege[ (Int32)eGutLast ][0];

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    dTotal  += MibelixProcs.BetragWert(m_Auftraege[ (Int32)eGutLast ][i].Betrag.Wert);
                }
                dTotal      =  Math.Round(dTotal, 2);

                xNS         = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.008.001.02");
                XNamespace xsi = XNamespace.Get(SEPA_XML_SCHEMA);
                sepaDoc = new XDocument( new XDeclaration("1.0", "UTF-8", "true"),
                                        new XElement(xNS + "Document",
                                             new XAttribute("xmlns", xNS),
                                             new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                             new XAttribute(xsi + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02 pain.008.001.02.xsd")
                                         )
                                     );

                String sMSGID       =  GetSEPAMessageID();
                var xE              =  new XElement(xNS + "CstmrDrctDbtInitn");
                GetSEPAHeader(xE, sMSGID, dTotal);
                xE.Add(AddAuftrageberLast(sMSGID, dTotal, true));
                sepaDoc.Root.Add(xE);

                xE = (XElement)xE.Element(xNS + "PmtInf");

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    aktAuftrag = m_Auftraege[ (Int32)eGutLast ][i];
                    xE.Add(AddPaymentLast3_1(sMSGID)); 
                }

            }
            catch( Exception e )
            {
                Logger.WriteLog("GetXMLLast_Standard_331\r\n" + e.ToString(), false);
                return null;
            }
            return SEPA_DECLARATION + Environment.NewLine + clsGlobal.RemoveWhitespace(sepaDoc.ToString());
        }

        /// <summary>
        /// bDtTm is set, but AddAuftrageberLast writes ReqdColltnDt without a Dt child either way.
        /// </summary>
        private String GetXMLLast_Standard_337()
        {
            Int32 iAnzahl   = m_Auftraege[ (Int32)eGutLast ].Count();
            Double dTotal   = 0.0;
            bDtTm           = true;

            try
            {
                aktAuftrag    = m_Auftraege[ (Int32)eGutLast ][0];

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    dTotal += MibelixProcs.BetragWert(m_Auftraege[ (Int32)eGutLast ][i].Betrag.Wert);
                }
                dTotal        = Math.Round(dTotal, 2);

                xNS           = XNamespace.Get("urn:iso:std:iso:20022:tech:xsd:pain.008.001.08");
                XNamespace xsi = XNamespace.Get(SEPA_XML_SCHEMA);

                sepaDoc = new XDocument( new XDeclaration("1.0", "UTF-8", "true"),
                                        new XElement(xNS + "Document",
                                             new XAttribute("xmlns", xNS),
                                             new XAttribute(XNamespace.Xmlns + "xsi", SEPA_XML_SCHEMA),
                                             new XAttribute(xsi + "schemaLocation", "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08 pain.008.001.08.xsd")
                                         )
                                     );

                String sMSGID       =  GetSEPAMessageID();
                var xE              =  new XElement(xNS + "CstmrDrctDbtInitn");
                GetSEPAHeader(xE, sMSGID, dTotal);
                xE.Add(AddAuftrageberLast(sMSGID, dTotal, true));
                sepaDoc.Root.Add(xE);

                xE = (XElement)xE.Element(xNS + "PmtInf");
                // The creditor ID is written once per PmtInf, after ChrgBr, and always comes from
                // the first order. AddPaymentLast3_7 therefore writes none per transaction.
                xE.Add(SetGlaeubigerID());

                for (Int32 i = 0; i < iAnzahl; i++)
                {
                    aktAuftrag = m_Auftraege[ (Int32)eGutLast ][i];
                    xE.Add(AddPaymentLast3_7(sMSGID)); 
                }
            }
            catch( Exception e )
            {
                Logger.WriteLog("GetXMLLast_Standard_331\r\n" + e.ToString(), false);
                return null;
            }
            return SEPA_DECLARATION + Environment.NewLine + clsGlobal.RemoveWhitespace(sepaDoc.ToString());
        }

        #endregion Lastschriften

        #region Parts

        /// <summary>
        /// Liefert die SEPA MessageID zu einem Auftrag
        /// </summary>
        /// <returns>als String formatierte MessageID</returns>
        private String GetSEPAMessageID()
        {
            // An order with a MsgId, such as the first order of a parsed file, keeps that ID.
            // Otherwise the ID is "MSGID", then the date as yyyy-MM-dd, then the last eight digits
            // of DateTime.Now.Ticks, then the incremented counter.
            if (String.IsNullOrEmpty(aktAuftrag.MsgId))
            {
                String sMessage = DateTime.Now.ToString("yyyy-MM-dd");
                String sCounter = DateTime.Now.Ticks.ToString();
                Int32 iLength   = sCounter.Length;

                if (iLength > 8) { sCounter = sCounter.Substring(iLength-8, 8); }

                // The prefix increment raises the shared clsGlobal.SEPAMessageSequence on every
                // generated ID. A counter at 4 therefore appends "5".
                sMessage = "MSGID" + sMessage + sCounter + (clsGlobal.SEPAMessageSequence += 1).ToString();

                return sMessage;
            }
            else
                return aktAuftrag.MsgId;
        }

        private XElement GetSEPAHeader(XElement xE, String sMSGID, Double dCtrlSum, Boolean bGrpg = true)
        {
            // GrpHdr is appended first and then fetched again, so its children are added in the
            // order the schema expects.
            xE.Add( new XElement(xNS + "GrpHdr") );

            // Betrag2String output has its commas turned into dots. If it returns "1234,50",
            // CtrlSum is written as "1234.50".
            String sCtrlSum = MibelixProcs.Betrag2String(dCtrlSum).Replace(",", ".");

            XElement xGrpHdr = xE.Element(xNS + "GrpHdr");
            if (xGrpHdr != null)
            {
                String sCreDT   = DateTime.Now.ToString("yyyy-MM-dd");
                xGrpHdr.Add( clsGlobal.CreateElement(xNS,
                                new String[] { "MsgId",         sMSGID }
                            ));
                // The timestamp is composed from DateTime.Now with fixed ".000" milliseconds and a
                // "Z" suffix.
                xGrpHdr.Add( clsGlobal.CreateElement(xNS,
                                new String[] { "CreDtTm",       sCreDT + "T" + clsGlobal.GetSEPATime(DateTime.Now) + ".000Z" }
                            ));

                // NbOfTxs is the number of orders in the active list.
                xGrpHdr.Add(clsGlobal.CreateElement(xNS,
                                new String[] { "NbOfTxs",       m_Auftraege[ (Int32)eGutLast ].Count().ToString() }
                            ));
                xGrpHdr.Add(clsGlobal.CreateElement(xNS,
                                new String[] { "CtrlSum",       sCtrlSum }
                            ));

                // Grpg is written only for version values below 5. It is GRPD only for
                // anlage_3_2_3 outside Sammel mode, and MIXD in every other case. No caller passes
                // bGrpg as false.
                if ((Int32)xmlVersion < 5)
                {
                    if (mbSammel || (xmlVersion != mibelixXMLVersion.anlage_3_2_3 && !mbSammel))
                    {
                        if (bGrpg) xGrpHdr.Add(clsGlobal.CreateElement(xNS,
                                        new String[] { "Grpg",          "MIXD" }
                                    ));
                    }
                    else
                    {
                        if (bGrpg) xGrpHdr.Add(clsGlobal.CreateElement(xNS,
                                        new String[] { "Grpg",          "GRPD" }
                                    ));
                    }
                }

         
                // The initiating party name is the first order's first creditor-side name, coded
                // with the umlaut flag, cut to 140 characters and trimmed.
                xGrpHdr.Add(clsGlobal.CreateElement(xNS,
                                new String[] { "InitgPty",      "Nm",       clsGlobal.GetSEPACoding(aktAuftrag.getAuftragGeber(0), bUmlaute, 140).Trim() } 
                            ));

            }
            return xGrpHdr;
        }

        /// <summary>
        /// Builds the single credit-transfer PmtInf from aktAuftrag, which is the first order at
        /// this point. Element order follows the schema: ID, method, batch flag, counts, type,
        /// date, debtor, account, agent, charge bearer.
        /// </summary>
        private XElement AddAuftrageber(String sMSGID, Double dCtrlSum, bool bNbOfTxs = false)
        {
            String sCtrlSum = MibelixProcs.Betrag2String(dCtrlSum).Replace(",", ".");
            XElement xFrag  = new XElement(xNS + "PmtInf");

            // PmtInfId is left out only for anlage_3_2_3 in Sammel mode. Otherwise the order's own
            // PmtInfId is used, or the message ID with "MSGID" replaced by "PAYID", so "MSGID…"
            // becomes "PAYID…".
            if (xmlVersion != mibelixXMLVersion.anlage_3_2_3 || !mbSammel)
            {
                if (String.IsNullOrEmpty(aktAuftrag.PmtInfId))
                {
                    sMSGID = sMSGID.Replace("MSGID", "PAYID");
                    xFrag.Add(clsGlobal.CreateElement(xNS,
                                    new String[] { "PmtInfId",  sMSGID }
                                ));
                }
                else
                    xFrag.Add(clsGlobal.CreateElement(xNS,
                                    new String[] { "PmtInfId",  aktAuftrag.PmtInfId }
                                ));
            }
            xFrag.Add(clsGlobal.CreateElement(xNS,
                            new string[] { "PmtMtd",    "TRF" }
                        ));

            // BtchBookg exists only for version values above 4. In Sammel mode it copies the
            // order's flag; single transfers always write false.
            if ((Int32)xmlVersion > 4)
            {
                if (mbSammel)
                {
                    if (aktAuftrag.BtchBookg)
                    {
                        xFrag.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "BtchBookg", "true" }
                                ));
                        Logger.WriteLog("AddAuftrageber : BtchBookg - Sammel : True", false);
                    }
                    else
                    {
                        xFrag.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "BtchBookg", "false" }
                                ));
                        Logger.WriteLog("AddAuftrageber : BtchBookg - Sammel: False", false);
                    }
                }
                else
                {
                    xFrag.Add(clsGlobal.CreateElement(xNS,
                                new string[] { "BtchBookg", "false" }
                            ));
                    Logger.WriteLog("AddAuftrageber : BtchBookg : False", false);
                }
            }

            if (bNbOfTxs)
            {
                xFrag.Add(
                    clsGlobal.CreateElement(xNS,
                        new String[] { "NbOfTxs", m_Auftraege[ (Int32)eGutLast ].Count().ToString() }
                    )
                );

                xFrag.Add(
                    clsGlobal.CreateElement(xNS,
                        new String[] { "CtrlSum", sCtrlSum }
                    )
                );
            }
            // In IPZ mode PmtTpInf holds service level SEPA and local instrument INST; otherwise
            // it holds only the SEPA service level.
            if (mbIPZ)
            {
                XElement xPmtTpInf = new XElement(xNS + "PmtTpInf");
                xPmtTpInf.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "SvcLvl",    "Cd",   "SEPA" }
                                ));
                xPmtTpInf.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "LclInstrm", "Cd",   "INST" }
                                ));
                xFrag.Add(xPmtTpInf);
            }
            else
                xFrag.Add(clsGlobal.CreateElement(xNS,
                                new string[] { "PmtTpInf", "SvcLvl", "Cd", "SEPA" }
                            ));

            // Date layout: HKIPT writes a plain date. Other IPZ orders use a Dt child when
            // clsGlobal.bPain119 is set. Non-IPZ orders use a Dt child when bDtTm is set. Except
            // for HKIPT, an empty AusfDatum is replaced by a fixed literal date.
            if (mbIPZ)
            {
                if (mbHKIPT)
                {
                    Logger.WriteLog("AddAuftrageber : ReqdExctnDt : HKIPT", false);
                    xFrag.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "ReqdExctnDt",  clsGlobal.FormatDateOut(aktAuftrag.AusfDatum, "YYYY-MM-DD") }
                                ));
                }
                else
                {
                    Logger.WriteLog("AddAuftrageber : ReqdExctnDt : HKIPZ", false);
                    if (clsGlobal.bPain119)
                    {
                        Logger.WriteLog("AddAuftrageber : ReqdExctnDt : HKIPZ : pain119", false);
                        if (String.IsNullOrEmpty(aktAuftrag.AusfDatum))
                            xFrag.Add(clsGlobal.CreateElement(xNS,
                                        new string[] { "ReqdExctnDt", "Dt", "1999-01-01" }
                                    ));
                        else
                            xFrag.Add(clsGlobal.CreateElement(xNS,
                                        new string[] { "ReqdExctnDt", "Dt", clsGlobal.FormatDateOut(aktAuftrag.AusfDatum, "YYYY-MM-DD") }
                                    ));
                    }
                    else
                    {
                        Logger.WriteLog("AddAuftrageber : ReqdExctnDt : HKIPZ : Standard", false);
                        if (String.IsNullOrEmpty(aktAuftrag.AusfDatum))
                            xFrag.Add(clsGlobal.CreateElement(xNS,
                                        new string[] { "ReqdExctnDt",   "1999-01-01" }
                                    ));
                        else
                            xFrag.Add(clsGlobal.CreateElement(xNS,
                                        new string[] { "ReqdExctnDt",   clsGlobal.FormatDateOut(aktAuftrag.AusfDatum, "YYYY-MM-DD") }
                                    ));
                    }
                }
            }
            else if (bDtTm)
            {
                Logger.WriteLog("AddAuftrageber : ReqdExctnDt : DTTM", false);
                if (String.IsNullOrEmpty(aktAuftrag.AusfDatum))
                    xFrag.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "ReqdExctnDt", "Dt", "1999-01-01" }
                                ));
                else
                    xFrag.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "ReqdExctnDt", "Dt", clsGlobal.FormatDateOut(aktAuftrag.AusfDatum, "YYYY-MM-DD") }
                                ));
            }
            else
            {
                Logger.WriteLog("AddAuftrageber : ReqdExctnDt", false);
                if (String.IsNullOrEmpty(aktAuftrag.AusfDatum))
                    xFrag.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "ReqdExctnDt", "1999-01-01" }
                                ));
                else
                    xFrag.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "ReqdExctnDt", clsGlobal.FormatDateOut(aktAuftrag.AusfDatum, "YYYY-MM-DD") }
                                ));
            }

            // Trim is called on Konto.IBAN and Konto.BIC, so the first order needs an account with
            // both values non-null.
            xFrag.Add(clsGlobal.CreateElement(xNS,
                            new String[] { "Dbtr",  "Nm",   clsGlobal.GetSEPACoding(aktAuftrag.getAuftragGeber(0), bUmlaute, 140).Trim() }
                        ));
            xFrag.Add(clsGlobal.CreateElement(xNS,
                            new String[] { "DbtrAcct", "Id", "IBAN", aktAuftrag.Konto.IBAN.Trim() }
                        ));

            // anlage_3_3_7 uses the element name BICFI and every other version uses BIC.
            // AddAuftrageberLast and AddPayment switch the same way.
            if (xmlVersion == mibelixXMLVersion.anlage_3_3_7)
                xFrag.Add(clsGlobal.CreateElement(xNS,
                                new String[] { "DbtrAgt", "FinInstnId", "BICFI", aktAuftrag.Konto.BIC.Trim() }
                            ));
            else
                xFrag.Add(clsGlobal.CreateElement(xNS,
                                new String[] { "DbtrAgt", "FinInstnId", "BIC", aktAuftrag.Konto.BIC.Trim() }
                            ));

            xFrag.Add(clsGlobal.CreateElement(xNS,
                            new string[] { "ChrgBr", "SLEV" }
                        ));

            return xFrag;
        }
        /// <summary>
        /// Direct-debit counterpart of AddAuftrageber, filled from the first order. Unlike the
        /// transfer version, BtchBookg is written for every version, and the collection date never
        /// gets a Dt child.
        /// </summary>
        private XElement AddAuftrageberLast(String sMSGID, Double dCtrlSum, bool bNbOfTxs = false)
        {
            String sCtrlSum = MibelixProcs.Betrag2String(dCtrlSum).Replace( ",", "." );
            XElement xFrag  = new XElement(xNS + "PmtInf");

            if (xmlVersion != mibelixXMLVersion.anlage_3_2_3 || !mbSammel)
            {
                if (String.IsNullOrEmpty(aktAuftrag.PmtInfId))
                {
                    sMSGID = sMSGID.Replace("MSGID", "PAYID");
                    xFrag.Add(clsGlobal.CreateElement(xNS,
                                    new String[] { "PmtInfId", sMSGID }
                                ));
                }
                else
                    xFrag.Add(clsGlobal.CreateElement(xNS,
                                    new String[] { "PmtInfId", aktAuftrag.PmtInfId }
                                ));
            }
            xFrag.Add(clsGlobal.CreateElement(xNS,
                            new string[] { "PmtMtd", "DD" }
                        ));

            if (mbSammel)
            {
                if (aktAuftrag.BtchBookg)
                {
                    xFrag.Add(clsGlobal.CreateElement(xNS,
                                new string[] { "BtchBookg", "true" }
                            ));
                    Logger.WriteLog("AddAuftrageberLast : BtchBookg - Sammel : True", false);
                }
                else
                {
                    xFrag.Add(clsGlobal.CreateElement(xNS,
                                new string[] { "BtchBookg", "false" }
                            ));
                    Logger.WriteLog("AddAuftrageberLast : BtchBookg - Sammel : False", false);
                }
            }
            else
            {
                xFrag.Add(clsGlobal.CreateElement(xNS,
                            new string[] { "BtchBookg", "false" }
                        ));
                Logger.WriteLog("AddAuftrageberLast : BtchBookg : False", false);
            }

            if (bNbOfTxs)
            {
                xFrag.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "NbOfTxs", m_Auftraege[ (Int32)eGutLast ].Count().ToString() }
                    )
                );

                xFrag.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "CtrlSum", sCtrlSum }
                    )
                );
            }

            XElement xPmtTpInf      = new XElement(xNS + "PmtTpInf");
            xPmtTpInf.Add(clsGlobal.CreateElement(xNS,
                                new string[] { "SvcLvl",    "Cd",   "SEPA" }
                            ));
            String sType            = "CORE";
            // HKBME and HKBSE orders become B2B; every other Kennung is written as CORE.
            switch (aktAuftrag.Kennung)
            {
                case "HKBME" : sType = "B2B"; break; 
                case "HKBSE" : sType = "B2B"; break; 
            } 


            xPmtTpInf.Add(clsGlobal.CreateElement(xNS,
                                new string[] { "LclInstrm", "Cd",   sType }
                            ));
            // A missing sequence type, or one that is not four characters long, is replaced by
            // RCUR in the order itself, so the stored order changes. "FRST" is kept and "" becomes
            // "RCUR".
            if (aktAuftrag.SequenceTyp == null || aktAuftrag.SequenceTyp.Length != 4) aktAuftrag.SequenceTyp = "RCUR";
            xPmtTpInf.Add(clsGlobal.CreateElement(xNS,
                                new string[] { "SeqTp", aktAuftrag.SequenceTyp }
                            ));

            xFrag.Add(xPmtTpInf);
            // The collection date is formatted by GetSEPADate.
            xFrag.Add(clsGlobal.CreateElement(xNS,
                            new string[] { "ReqdColltnDt", clsGlobal.GetSEPADate(aktAuftrag.AusfDatum) }
                        ));
            xFrag.Add(clsGlobal.CreateElement(xNS,
                            new string[] { "Cdtr", "Nm", clsGlobal.GetSEPACoding(aktAuftrag.getAuftragGeber(0), bUmlaute, 140).Trim() }
                        ));
            xFrag.Add(clsGlobal.CreateElement(xNS,
                            new string[] { "CdtrAcct", "Id", "IBAN", aktAuftrag.Konto.IBAN.Trim() }
                        ));

            if (xmlVersion == mibelixXMLVersion.anlage_3_3_7)
                xFrag.Add(clsGlobal.CreateElement(xNS,
                                new string[] { "CdtrAgt", "FinInstnId", "BICFI", aktAuftrag.Konto.BIC.Trim() }
                            ));
            else
                xFrag.Add(clsGlobal.CreateElement(xNS,
                                new string[] { "CdtrAgt", "FinInstnId", "BIC", aktAuftrag.Konto.BIC.Trim() }
                            ));

            xFrag.Add(clsGlobal.CreateElement(xNS,
                            new string[] { "ChrgBr", "SLEV" }
                        ));

            return xFrag;
        }

        /// <summary>
        /// Builds one CdtTrfTxInf from aktAuftrag in the order the schema expects: payment ID,
        /// amount, creditor agent, name, account, purpose, remittance text. Trim and Length are
        /// called on EndToEndID, GegenKonto.BIC and GegenKonto.BLZ, so these must be non-null.
        /// </summary>
        private XElement AddPayment(String sMSGID)
        {
            XElement paymentNode = new XElement(xNS + "CdtTrfTxInf");

            // An empty or whitespace-only EndToEndID is written as NOTPROVIDED.
            if (String.IsNullOrEmpty(aktAuftrag.EndToEndID.Trim()))
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "PmtId", "EndToEndId", "NOTPROVIDED" }
                    )
                );
            else
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "PmtId", "EndToEndId", clsGlobal.GetSEPACodingMandat(aktAuftrag.EndToEndID) }
                    )
                );

            // FormatOut formats the amount to two decimals, and CreateCurrencyElement wraps it in
            // Amt/InstdAmt with a dot as the separator.
            paymentNode.Add(
                CreateCurrencyElement(clsGlobal.FormatOut(aktAuftrag.Betrag.Wert, 2))
            );

            // The creditor agent comes from BIC, or else from the BLZ text in the same element.
            // With neither present, no CdtrAgt is written.
            if (aktAuftrag.GegenKonto.BIC.Length > 0)
            {
                if (xmlVersion == mibelixXMLVersion.anlage_3_3_7)
                    paymentNode.Add(
                        clsGlobal.CreateElement(xNS,
                            new string[] { "CdtrAgt", "FinInstnId", "BICFI", aktAuftrag.GegenKonto.BIC.Trim() }
                        )
                    );
                else
                    paymentNode.Add(
                        clsGlobal.CreateElement(xNS,
                            new string[] { "CdtrAgt", "FinInstnId", "BIC", aktAuftrag.GegenKonto.BIC.Trim() }
                        )
                    );
            }

            else if (aktAuftrag.GegenKonto.BLZ.Length > 0)
            {
                if (xmlVersion == mibelixXMLVersion.anlage_3_3_7)
                    paymentNode.Add(
                        clsGlobal.CreateElement(xNS,
                            new string[] { "CdtrAgt", "FinInstnId", "BICFI", aktAuftrag.GegenKonto.BLZ.Trim() }
                        )
                    );
                else
                    paymentNode.Add(
                        clsGlobal.CreateElement(xNS,
                            new string[] { "CdtrAgt", "FinInstnId", "BIC", aktAuftrag.GegenKonto.BLZ.Trim() }
                        )
                    );
            }
            paymentNode.Add(
                clsGlobal.CreateElement(xNS,
                    new string[] { "Cdtr", "Nm", clsGlobal.GetSEPACoding(aktAuftrag.getEmpfaenger(0), bUmlaute, 70) }
                )
            );

            // The IBAN is preferred; otherwise Nummer goes into the IBAN element. With neither
            // present, no CdtrAcct is written.
            if (!String.IsNullOrEmpty(aktAuftrag.GegenKonto.IBAN))
            {
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "CdtrAcct", "Id", "IBAN", aktAuftrag.GegenKonto.IBAN.Trim() }
                    )
                );
            }
            else if (!String.IsNullOrEmpty(aktAuftrag.GegenKonto.Nummer))
            {
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "CdtrAcct", "Id", "IBAN", aktAuftrag.GegenKonto.Nummer.Trim() }
                    )
                );
            }
            // The purpose code is trimmed in the order itself and written only when exactly four
            // characters remain. " SALA " becomes "SALA" and is written; "SAL" is dropped.
            if (!String.IsNullOrEmpty(aktAuftrag.PurposeCode)) aktAuftrag.PurposeCode = aktAuftrag.PurposeCode.Trim();
            if (!String.IsNullOrEmpty(aktAuftrag.PurposeCode) && aktAuftrag.PurposeCode.Length == 4)
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new String[] { "Purp", "Cd", aktAuftrag.PurposeCode }
                    )
                );

            // The emptiness check uses the trimmed text, but the value written is built again
            // untrimmed. It is cut to 147 characters and then coded with a limit of 140.
            String sVWZ = GetVWZAsString(147).Trim();
            if (sVWZ.Length > 0) 
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "RmtInf", "Ustrd", clsGlobal.GetSEPACoding(GetVWZAsString(147), bUmlaute, 140) }
                    )
                );

            return paymentNode;
        }

        /// <summary>
        /// Builds a DrctDbtTxInf for the older direct-debit layouts, with mandate data, creditor
        /// scheme ID, debtor agent, optional postal address, account and remittance text.
        /// </summary>
        private XElement AddPaymentLast(String sMSGID)
        {
            XElement paymentNode = new XElement(xNS + "DrctDbtTxInf");

            if (String.IsNullOrEmpty(aktAuftrag.EndToEndID.Trim()))
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "PmtId", "EndToEndId", "NOTPROVIDED" }
                    )
                );
            else
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "PmtId", "EndToEndId", clsGlobal.GetSEPACodingMandat(aktAuftrag.EndToEndID) }
                    )
                );

            paymentNode.Add(
                CreateCurrencyElementLast(clsGlobal.FormatOut(aktAuftrag.Betrag.Wert, 2))
            );

            // The mandate block holds the coded reference, the signature date from GetSEPADate and
            // a fixed AmdmntInd of false.
            XElement DrctDbtTx     = new XElement(xNS + "DrctDbtTx");
            XElement MndtRltdInf   = new XElement(xNS + "MndtRltdInf");

            MndtRltdInf.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "MndtId",    clsGlobal.GetSEPACodingMandat(aktAuftrag.Mandatsref)}
                                    )
                            );
            MndtRltdInf.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "DtOfSgntr", clsGlobal.GetSEPADate(aktAuftrag.DtOfSgntr) }
                                 )
                            );
            MndtRltdInf.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "AmdmntInd", "false" }
                                 )
                            );
            DrctDbtTx.Add(MndtRltdInf);

            // Version values below 5 use OthrId with IdTp SEPA; newer ones use Othr with
            // SchmeNm/Prtry SEPA. The variable is reused to hold CdtrSchmeId, which becomes a
            // sibling of MndtRltdInf inside DrctDbtTx.
            if ((Int32)xmlVersion < 5)
            {
                MndtRltdInf     = new XElement(clsGlobal.CreateElement(xNS,
                                    new String[] { "CdtrSchmeId", "Id", "PrvtId", "OthrId", "Id", aktAuftrag.GläubigerID }
                                  ));
                // With the chain CdtrSchmeId > Id > PrvtId > OthrId > Id, the descendants are Id,
                // PrvtId, OthrId, Id, so index Count-2 is OthrId. IdTp is then added beside the
                // inner Id.
                var xF          = (MndtRltdInf.Descendants()).ElementAt( MndtRltdInf.Descendants().Count()-2 );
                xF.Add(clsGlobal.CreateElement(xNS,
                                        new String[] { "IdTp", "SEPA" }
                                  ));
            }
            else
            {
                MndtRltdInf     = new XElement(clsGlobal.CreateElement(xNS,
                                new String[] { "CdtrSchmeId", "Id", "PrvtId", "Othr", "Id", aktAuftrag.GläubigerID }
                                ));
                var xF = (MndtRltdInf.Descendants()).ElementAt(MndtRltdInf.Descendants().Count() - 2);
                xF.Add(clsGlobal.CreateElement(xNS,
                                        new String[] { "SchmeNm", "Prtry", "SEPA" }
                                  ));
            }
            DrctDbtTx.Add(MndtRltdInf);
            paymentNode.Add(DrctDbtTx);

            // Debtor agent from BIC, else from BLZ, else Othr/Id NOTPROVIDED. This method always
            // uses the element name BIC.
            if (aktAuftrag.GegenKonto.BIC.Length > 0)
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "DbtrAgt", "FinInstnId", "BIC", aktAuftrag.GegenKonto.BIC.Trim() }
                    )
                );
            else if (aktAuftrag.GegenKonto.BLZ.Length > 0)
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "DbtrAgt", "FinInstnId", "BIC", aktAuftrag.GegenKonto.BLZ.Trim() }
                    )
                );
            else
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "DbtrAgt", "FinInstnId", "Othr", "Id", "NOTPROVIDED" }
                    )
                );

            // A postal address is written when any of Land, Strasse or Stadt is non-empty. Street
            // and town become two AdrLine elements; otherwise Dbtr holds only the name.
            if (!(String.IsNullOrEmpty(aktAuftrag.Land) && String.IsNullOrEmpty(aktAuftrag.Strasse) ) || !String.IsNullOrEmpty(aktAuftrag.Stadt) )
            {
                XElement xDbtr  = new XElement(xNS + "Dbtr");
                xDbtr.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "Nm", clsGlobal.GetSEPACoding(aktAuftrag.getEmpfaenger(0), bUmlaute, 70) }
                    )
                );

                XElement xFrag  = new XElement(xNS + "PstlAdr");
                if (!String.IsNullOrEmpty(aktAuftrag.Land))
                    xFrag.Add(
                        clsGlobal.CreateElement( xNS,
                            new string[] { "Ctry", aktAuftrag.Land }
                        )
                    );

                if (!String.IsNullOrEmpty(aktAuftrag.Strasse))
                    xFrag.Add(
                        clsGlobal.CreateElement(xNS,
                            new string[] { "AdrLine", clsGlobal.GetSEPACoding(aktAuftrag.Strasse, bUmlaute,  0) }
                        )
                    );

                if (!String.IsNullOrEmpty(aktAuftrag.Stadt))
                    xFrag.Add(
                        clsGlobal.CreateElement(xNS,
                            new string[] { "AdrLine", clsGlobal.GetSEPACoding(aktAuftrag.Stadt,   bUmlaute,  0) }
                        )
                    );

                xDbtr.Add(xFrag);
                paymentNode.Add(xDbtr);
            }
            else
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "Dbtr", "Nm", clsGlobal.GetSEPACoding(aktAuftrag.getEmpfaenger(0), bUmlaute, 70) }
                    )
                );

            if (!String.IsNullOrEmpty(aktAuftrag.GegenKonto.IBAN))
            {
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "DbtrAcct", "Id", "IBAN", aktAuftrag.GegenKonto.IBAN.Trim() }
                    )
                );
            }
            else if (!String.IsNullOrEmpty(aktAuftrag.GegenKonto.Nummer))
            {
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "DbtrAcct", "Id", "IBAN", aktAuftrag.GegenKonto.Nummer.Trim() }
                    )
                );
            }

            String sVWZ = GetVWZAsString(147).Trim();
            if (sVWZ.Length > 0) paymentNode.Add(
                clsGlobal.CreateElement(xNS,
                    new string[] { "RmtInf", "Ustrd", clsGlobal.GetSEPACoding(sVWZ, bUmlaute, 140) }
                )
            );

            return paymentNode;
        }

        /// <summary>
        /// Variant for anlage_3_3_1. The creditor ID is written into every DrctDbtTx through
        /// SetGlaeubigerID, and Dbtr carries the name only, without a postal address.
        /// </summary>
        private XElement AddPaymentLast3_1(String sMSGID)
        {
            XElement paymentNode = new XElement(xNS + "DrctDbtTxInf");

            if (String.IsNullOrEmpty(aktAuftrag.EndToEndID.Trim()))
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "PmtId", "EndToEndId", "NOTPROVIDED" }
                    )
                );
            else
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "PmtId", "EndToEndId", clsGlobal.GetSEPACodingMandat(aktAuftrag.EndToEndID) }
                    )
                );

            paymentNode.Add(
                CreateCurrencyElementLast(clsGlobal.FormatOut(aktAuftrag.Betrag.Wert, 2))
            );


            XElement DrctDbtTx     = new XElement(xNS + "DrctDbtTx");
            XElement MndtRltdInf   = new XElement(xNS + "MndtRltdInf");

            MndtRltdInf.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "MndtId", clsGlobal.GetSEPACodingMandat(aktAuftrag.Mandatsref)}
                                    )
                            );
            MndtRltdInf.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "DtOfSgntr", clsGlobal.GetSEPADate(aktAuftrag.DtOfSgntr) }
                                 )
                            );
            MndtRltdInf.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "AmdmntInd", "false" }
                                 )
                            );
            DrctDbtTx.Add(MndtRltdInf);

            DrctDbtTx.Add(SetGlaeubigerID());
            paymentNode.Add(DrctDbtTx);

            if (aktAuftrag.GegenKonto.BIC.Length > 0)
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "DbtrAgt", "FinInstnId", "BIC", aktAuftrag.GegenKonto.BIC.Trim() }
                    )
                );
            else if (aktAuftrag.GegenKonto.BLZ.Length > 0)
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "DbtrAgt", "FinInstnId", "BIC", aktAuftrag.GegenKonto.BLZ.Trim() }
                    )
                );
            else
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "DbtrAgt", "FinInstnId", "Othr", "Id", "NOTPROVIDED" }
                    )
                );


            paymentNode.Add(
                clsGlobal.CreateElement(xNS,
                    new string[] { "Dbtr", "Nm", clsGlobal.GetSEPACoding(aktAuftrag.getEmpfaenger(0), bUmlaute, 70) }
                )
            );

            if (!String.IsNullOrEmpty(aktAuftrag.GegenKonto.IBAN))
            {
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "DbtrAcct", "Id", "IBAN", aktAuftrag.GegenKonto.IBAN.Trim() }
                    )
                );
            }
            else if (!String.IsNullOrEmpty(aktAuftrag.GegenKonto.Nummer))
            {
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "DbtrAcct", "Id", "IBAN", aktAuftrag.GegenKonto.Nummer.Trim() }
                    )
                );
            }

            String sVWZ = GetVWZAsString(147).Trim();
            if (sVWZ.Length > 0) paymentNode.Add(
                clsGlobal.CreateElement(xNS,
                    new string[] { "RmtInf", "Ustrd", clsGlobal.GetSEPACoding(sVWZ, bUmlaute, 140) }
                )
            );

            return paymentNode;
        }

        /// <summary>
        /// Variant for anlage_3_3_7. It uses BICFI for the debtor agent, leaves the creditor ID to
        /// the PmtInf level, and writes a structured address through GetPstlAdr when Strasse is
        /// set.
        /// </summary>
        private XElement AddPaymentLast3_7(String sMSGID)
        {
            XElement paymentNode = new XElement(xNS + "DrctDbtTxInf");

            if (String.IsNullOrEmpty(aktAuftrag.EndToEndID.Trim()))
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "PmtId", "EndToEndId", "NOTPROVIDED" }
                    )
                );
            else
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "PmtId", "EndToEndId", clsGlobal.GetSEPACodingMandat(aktAuftrag.EndToEndID) }
                    )
                );

            paymentNode.Add(
                CreateCurrencyElementLast(clsGlobal.FormatOut(aktAuftrag.Betrag.Wert, 2))
            );


            XElement DrctDbtTx     = new XElement(xNS + "DrctDbtTx");
            XElement MndtRltdInf   = new XElement(xNS + "MndtRltdInf");

            MndtRltdInf.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "MndtId", clsGlobal.GetSEPACodingMandat(aktAuftrag.Mandatsref)}
                                    )
                            );
            MndtRltdInf.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "DtOfSgntr", clsGlobal.GetSEPADate(aktAuftrag.DtOfSgntr) }
                                 )
                            );
            MndtRltdInf.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "AmdmntInd", "false" }
                                 )
                            );
            DrctDbtTx.Add(MndtRltdInf);

            paymentNode.Add(DrctDbtTx);

            if (aktAuftrag.GegenKonto.BIC.Length > 0)
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "DbtrAgt", "FinInstnId", "BICFI", aktAuftrag.GegenKonto.BIC.Trim() }  
                    )
                );
            else if (aktAuftrag.GegenKonto.BLZ.Length > 0)
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "DbtrAgt", "FinInstnId", "BICFI", aktAuftrag.GegenKonto.BLZ.Trim() }
                    )
                );
            else
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "DbtrAgt", "FinInstnId", "Othr", "Id", "NOTPROVIDED" }
                    )
                );

            // Without a street no address is written, even when town or country are set.
            if (String.IsNullOrEmpty(aktAuftrag.Strasse))
            {
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "Dbtr", "Nm", clsGlobal.GetSEPACoding(aktAuftrag.getEmpfaenger(0), bUmlaute, 70) }
                    )
                );
            }
            else
            {

                XElement xAdr   = new XElement(xNS + "Dbtr");
                xAdr.Add(clsGlobal.CreateElement(xNS,
                                    new string[] { "Nm", clsGlobal.GetSEPACoding(aktAuftrag.getEmpfaenger(0), bUmlaute, 70) }
                                )
                         );
                xAdr.Add(GetPstlAdr());
                paymentNode.Add(xAdr);
            }

            if (!String.IsNullOrEmpty(aktAuftrag.GegenKonto.IBAN))
            {
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "DbtrAcct", "Id", "IBAN", aktAuftrag.GegenKonto.IBAN.Trim() }
                    )
                );
            }
            else if (!String.IsNullOrEmpty(aktAuftrag.GegenKonto.Nummer))
            {
                paymentNode.Add(
                    clsGlobal.CreateElement(xNS,
                        new string[] { "DbtrAcct", "Id", "IBAN", aktAuftrag.GegenKonto.Nummer.Trim() }
                    )
                );
            }

            String sVWZ = GetVWZAsString(147).Trim();
            if (sVWZ.Length > 0) paymentNode.Add(
                clsGlobal.CreateElement(xNS,
                    new string[] { "RmtInf", "Ustrd", clsGlobal.GetSEPACoding(sVWZ, bUmlaute,140) }
                )
            );

            return paymentNode;
        }

        /// <summary>
        /// The log records whether the creditor ID of aktAuftrag is null, empty or present. The
        /// element is built in each case.
        /// </summary>
        private XElement SetGlaeubigerID()
        {

            if (aktAuftrag.GläubigerID == null)
                Logger.WriteLog("SetGlaeubigerID Null", false);
            else if (String.IsNullOrEmpty(aktAuftrag.GläubigerID))
                Logger.WriteLog("SetGlaeubigerID Leer", false);
            else        
                Logger.WriteLog("SetGlaeubigerID vorhanden", false);

            XElement MndtRltdInf = new XElement(clsGlobal.CreateElement(xNS,
                                                   new String[] { "CdtrSchmeId", "Id", "PrvtId", "Othr", "Id", aktAuftrag.GläubigerID }
                                            ));
            // With the chain CdtrSchmeId > Id > PrvtId > Othr > Id, index Count-2 of the
            // descendants is Othr, so SchmeNm is added after the inner Id.
            var xF = (MndtRltdInf.Descendants()).ElementAt(MndtRltdInf.Descendants().Count() - 2);
            xF.Add(clsGlobal.CreateElement(xNS,
                                    new String[] { "SchmeNm", "Prtry", "SEPA" }
                              ));
            return MndtRltdInf;
        }

        /// <summary>
        /// Elements follow the order street, postcode, town, country. Only the postcode is
        /// optional; town and country are written even when empty, and the country is not passed
        /// through GetSEPACoding.
        /// </summary>
        private XElement GetPstlAdr()
        {
            XElement xFrag = new XElement(xNS + "PstlAdr");
            xFrag.Add(clsGlobal.CreateElement(xNS,
                            new string[] { "StrtNm", clsGlobal.GetSEPACoding(aktAuftrag.Strasse, bUmlaute, 70) }
                        )
                    );
            if (!String.IsNullOrEmpty(aktAuftrag.PLZ)) xFrag.Add(clsGlobal.CreateElement(xNS,
                            new string[] { "PstCd", clsGlobal.GetSEPACoding(aktAuftrag.PLZ, bUmlaute, 16) }
                        )
                    );
            xFrag.Add(clsGlobal.CreateElement(xNS,
                            new string[] { "TwnNm", clsGlobal.GetSEPACoding(aktAuftrag.Stadt, bUmlaute, 35) }
                        )
                    );

            xFrag.Add(clsGlobal.CreateElement(xNS,
                            new string[] { "Ctry", aktAuftrag.Land }
                        )
                    );

            return xFrag;
        }

        private XElement CreateCurrencyElement(String sText)
        {
            // Credit transfers wrap InstdAmt in Amt. The currency is fixed at EUR and the comma
            // becomes a dot, so "12,50" is written as "12.50".
            XElement xFrag = new XElement(xNS + "Amt",
                                 new XElement(xNS + "InstdAmt",
                                      new XAttribute("Ccy", "EUR"),
                                      sText.Replace(",", ".")
                                  )
                            );

            return xFrag;
        }

        private XElement CreateCurrencyElementLast(String sText)
        {
            // A bare integer gets a trailing dot before BetragWert reads it, so "15" becomes
            // "15."; the value is then formatted again by Betrag2String. Direct debits write
            // InstdAmt without an Amt wrapper.
            if (sText.IndexOf('.') < 0 &&  sText.IndexOf(',') < 0) sText += ".";

            XElement xFrag = new XElement(xNS + "InstdAmt",
                                 new XAttribute("Ccy", "EUR"),
                                 MibelixProcs.Betrag2String(MibelixProcs.BetragWert(sText)).Replace(",", "." )
                            );

            return xFrag;
        }

        private String GetVWZAsString(Int32 iMaxLength)
        {
            String sVWZ    = aktAuftrag.getVerwendungszweck(0);

            Int32 iVWZCount = aktAuftrag.getVWZCount();
            Int32 i         = 0;
            for ( i = 1; i < iVWZCount; i++)
            {
                sVWZ   += " " + aktAuftrag.getVerwendungszweck( i );
            }
            // The joined text is cut to iMaxLength characters; with 147 a 200-character text keeps
            // its first 147.
            if (sVWZ.Length > iMaxLength) sVWZ = sVWZ.Substring( 0, iMaxLength );

            return sVWZ;
        }

        #endregion Parts

        #endregion XML-Builder
    }
}
