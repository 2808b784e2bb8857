using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using System.IO;


namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Static store for per-bank customer system IDs and signature IDs: flat files named by bank
    /// code in the app-data folder, plus an XML configuration whose path is set through SetXmlPath.
    /// </summary>
    public static class HbciConfigFile
    {

        // config.xml Root
        private const string ROOT_NODE = "HbciConfig";

        //Know Customer System File 
        private const string KID_ENDING = ".kid";
        /// <summary>
        /// Customer system ID files are named KID_&lt;blz&gt;.kid, one file per bank code, each
        /// line holding one user.
        /// </summary>
        private const string KID_START = "KID_";

        //Signature ID File
        private const string SID_ENDING = ".sid";
        /// <summary>
        /// Signature ID files are named SID_&lt;blz&gt;.sid, with the same line layout as the .kid
        /// files.
        /// </summary>
        private const string SID_START = "SID_";

       	
		/// <summary>
		/// Returns the stored customer system ID for this user, or "" when the user is empty, the
		/// file is missing or no line matches. A read error deletes the file after telling the
		/// user.
		/// </summary>
		public static string GetKundensystemID(string blz, string benutzerkennung)
        {
            // Guards the PadRight below, which would throw on null.
            if (string.IsNullOrEmpty(benutzerkennung))
                return "";

            // Die KSID muss mit Trennzeichen gefüllt werden. Ansonsten kann es sein, dass das Konto nicht in der Datei gefunden wird
            string Benutzerkennung = benutzerkennung.PadRight(30);
            string ksid = "";

            // The bank code goes into the file name unchanged, so it must hold only characters
            // valid in a path.
            string DateiName = Path.Combine(Globals.PathAppData, KID_START + blz + KID_ENDING);

            if (File.Exists(DateiName))
            {
                using (StreamReader reader = new StreamReader(DateiName, Encoding.Default))
                {
                    try
                    {
                        string inputLine;
                        while ((inputLine = reader.ReadLine()) != null)
                        {
                            // Each line is the user padded to 30 characters, then ':' and the
                            // value. Matching on the padded prefix stops user "12" from hitting a
                            // line for "123".
                            if (inputLine.StartsWith(Benutzerkennung))
                            {
                                // The search starts at index 29, so a ':' inside the padded user
                                // never counts. For user "ab", the line "ab" + 28 spaces + ":4711"
                                // has its ':' at index 30, giving "4711".
                                int trennung = inputLine.IndexOf(":", 29);
                                ++trennung;
                                // Takes everything after the ':' to the end of the line, so a
                                // value may itself contain ':'.
                                ksid = inputLine.Substring(trennung, inputLine.Length - trennung);
                                break;
                            }
                        }
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        reader.Close();
                        Log.Add("GetKundensystemID: Exception " + ex.ToString());
                        MessageBox.Show("Die Datei " + DateiName + " ist beschädigt. Bitte führen Sie ein Synchronisierung über die Kontenverwaltung durch.", "Kundensystem-ID", MessageBoxButton.OK, MessageBoxImage.Stop);
                        
                        //File löschen und mit Synchr. neu anfangen.
                        File.Delete(DateiName);	
                    }
                }
            }
            else
                Log.Add("Datei mit KundensystemID nicht gefunden:" + DateiName);

            return ksid;
		}       	
       	
         
        /// <summary>
        /// Same lookup as GetKundensystemID, but against the .sid file. There is no empty-user
        /// guard, so a null user throws from PadRight.
        /// </summary>
        public static string GetSignaturID(string blz, string benutzerkennung)
        {
        	
	    	string Benutzerkennung = benutzerkennung.PadRight(30);
            string sigID = "";

            string DateiName = Path.Combine(Globals.PathAppData, SID_START + blz + SID_ENDING);

            if (File.Exists(DateiName))
            {
                using (StreamReader reader = new StreamReader(DateiName, Encoding.Default))
                {
                    try
                    {
                        string inputLine;
                        while ((inputLine = reader.ReadLine()) != null)
                         {
                            if (inputLine.StartsWith(Benutzerkennung))
                            {
                        		int trennung = inputLine.IndexOf(":", 29);
                                ++trennung;
                                sigID = inputLine.Substring(trennung, inputLine.Length - trennung);
                                break;
                            }
                        }
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        reader.Close();
                        Log.Add("GetSignaturID: Exception " + ex.ToString());
                        MessageBox.Show("Die Datei " + DateiName + " ist beschädigt. Bitte führen Sie ein Synchronisierung über die Kontenverwaltung durch.", "Signatur-ID", MessageBoxButton.OK, MessageBoxImage.Stop);
                        
                        //File löschen und mit Synchr. neu anfangen.
                        File.Delete(DateiName);	
                    }
                }
            }
           	
            return sigID;
		}       	
         

		/// <summary>
		/// Rewrites the .sid file with this user's line replaced by the new signature ID. Other
		/// users' lines are kept and the new line goes last.
		/// </summary>
		public static void SetSignaturID(string blz, string benutzerkennung, int signaturId)
        {
        	string Benutzerkennung = benutzerkennung.PadRight(30);

            string DateiName = Path.Combine(Globals.PathAppData, SID_START + blz + SID_ENDING);

            StringBuilder sb = new StringBuilder();

            // Wenn noch Kontednatum in der neuen Datei vorhanden ist, bleiben sie erhalten
            if (File.Exists(DateiName))
            {
                using (StreamReader reader = new StreamReader(DateiName, Encoding.Default))
                {

                    try
                    {
                        string inputLine;
                        while ((inputLine = reader.ReadLine()) != null)
                        {
                            // Lines of 100 characters or more are dropped rather than copied, so a
                            // damaged line cannot be carried into every rewrite.
                            if (inputLine.Length < 100) //-> damit eine kaputte Datei nicht immer wieder um den selben Wert wächst
                            {
                                // Drops every existing line for this user, duplicates included, so
                                // only the one appended below remains.
                                if (!inputLine.StartsWith(Benutzerkennung))
                                {
                                    sb.Append(inputLine + Environment.NewLine);
                                }
                                // Stops copying at 10,000 characters; lines past that point are
                                // lost on rewrite, and the event is logged.
                                if (sb.Length > 10000)
                                {
                                    Log.AddWithDate("SetSignaturID: Länge > 10000 : " + sb.ToString().Left(200) + "  ...  " + sb.ToString().Right(200));
                                    break;
                                }
                            }
                        }
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        reader.Close();
                        Log.Add("SetSignaturID: Exception " + ex.ToString());
                        MessageBox.Show("Die Datei " + DateiName + " ist beschädigt. Bitte führen Sie ein Synchronisierung über die Kontenverwaltung durch.", "Signatur-ID", MessageBoxButton.OK, MessageBoxImage.Stop);
                        
                        //File löschen und mit Synchr. neu anfangen.
                        File.Delete(DateiName);	
                        // After a read error the file is already deleted and the new ID is not
                        // written; the next call finds no file and creates one.
                        return;
                    }
                }
                // The value is written after the ':' with no padding, which matches what
                // GetSignaturID reads back as the tail of the line.
                sb.Append(Benutzerkennung + ":" + signaturId.ToString() + Environment.NewLine);
                File.WriteAllText(DateiName, sb.ToString(), Encoding.Default);
            }
            else
            {
                string zeile = Benutzerkennung + ":" + signaturId.ToString();
                // Only reached when the file does not exist, so append mode here just creates it.
                using (StreamWriter Datei = new StreamWriter(DateiName, true, Encoding.Default))
                {
                    Datei.WriteLine(zeile);
                    Datei.Close();
                }
            }
		}	   	
     
       	
		/// <summary>
		/// Same rewrite scheme as SetSignaturID, applied to the .kid file with a string value.
		/// </summary>
		public static void SetKundensystemID(string blz, string benutzerkennung, string ksid)
		{
        	string Benutzerkennung = benutzerkennung.PadRight(30);

            // Es wird eine Datei mit der BLZ angelegt. Das schont die Ressourcen
            string DateiName = Path.Combine(Globals.PathAppData, KID_START + blz + KID_ENDING);

            string inputLine;
            string newText = "";
            	
            // Wenn noch Kontednatum in der neuen Datei vorhanden ist, bleiben sie erhalten
            if (File.Exists(DateiName))
            {
                using (StreamReader reader = new StreamReader(DateiName, Encoding.Default))
                {
                    try
                    {
                        while ((inputLine = reader.ReadLine()) != null)
                        {
                            if (inputLine.Length < 100) //-> damit eine kaputte Datei nicht immer wieder um den selben Wert wächst
                            {
                                if (!inputLine.StartsWith(Benutzerkennung))
                                {
                                    // Repeated string concatenation; fine within the
                                    // 10,000-character cap enforced below.
                                    newText = newText + inputLine + Environment.NewLine;
                                }
                                if (newText.Length > 10000)
                                {
                                    Log.AddWithDate("SetKundensystemID: Länge > 10000 : " + newText.Left(200) + "  ...  " + newText.Right(200));
                                    break;
                                }
                            }
                        }
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        reader.Close();
                        Log.Add("SetKundensystemID: Exception " + ex.ToString());
                        MessageBox.Show("Die Datei " + DateiName + " ist beschädigt. Bitte führen Sie ein Synchronisierung über die Kontenverwaltung durch.", "Kundensystem-ID", MessageBoxButton.OK, MessageBoxImage.Stop);

                        //File löschen und mit Synchr. neu anfangen.
                        File.Delete(DateiName);	
                        return;
                    }
                }
				
                // Am Ende wird der Text gespeichert
                newText = newText + Benutzerkennung + ":" + ksid + Environment.NewLine;
                File.WriteAllText(DateiName, newText, Encoding.Default);
            }
            else  //das File ist neu
            {
                string zeile = Benutzerkennung + ":" + ksid;
                using (StreamWriter datei = new StreamWriter(DateiName, true, Encoding.Default))
                {
                    datei.WriteLine(zeile);
                    datei.Close();
                }
            }

            Log.Add("Neue KSID in Datei geschrieben: " + DateiName);
                        		
		}

        #region ////////////////// OLD XML ///////////////     		

		#region // Public ///

		/// <summary>
		/// Folder that holds HbciConfig.xml. While it is still "", the file resolves against the
		/// working directory.
		/// </summary>
		public static string _pathNeu = "";
		

        /// <summary>
        /// Loads configuration XML file
        /// </summary>        
        public static void Load()
        {
            try
            {
                // A missing or unparsable file lands in the catch, which replaces the whole
                // configuration with an empty one and saves it, overwriting any unreadable file.
                m_config = XElement.Load(ConfigFileName());
                CheckValidXML();
            }
            catch (Exception)
            {
                MakeXML();
                Log.Error("HbciConfigFile", "HBCI-Config File wurde nicht gefunden.");
            }
        }

        /// <summary>
        /// Saves configuration to XML file
        /// </summary>
        public static void Save()
        {
            try
            {
                m_config.Save(ConfigFileName());
            }
            catch (Exception ex)
            {
                Log.Error("HbciConfigFile.Save", ex.ToString());
            }
        }

        /// <summary>
        /// Über die BLZ und den Benutzernamen wird der Knoten mit der Kundensystem ID herausgesucht und zurückgegeben
        /// Die KSID kommt immer direkt nach den Banken
        /// </summary>
        /// <param name="BLZ">BLZ</param>
        /// <param name="Benutzer">Name des Benutzers</param>
        /// <returns>Knoten mit Kundensystem Id</returns>
        private static XElement GetKSIDNode(string BLZ, string Benutzer)
        {         
            // Returns the KSID element for this user under the bank. Creates and saves one if none
            // exists; returns null on error.
            try
            {
                // Die Bankenknoten und deren Element werden in eine Liste gesschrieben
                XElement bank = GetBankNode(BLZ);
               
                //Die KSIDknoten in eine Liste schreiben. KSID hat immer den selben namen. Die Benutzer sind bei dieser Liste otag egal.
                IEnumerable<XElement> my_KSID = from n in bank.Elements().ToList()
                                                where n.Name == "KSID"
                                                select n;

                // Wenn die Liste leer ist, wird eine KSID mit leerem Attribute Kennung angelegt
                if (my_KSID.Count() == 0)
                {
                    // The new node has no Kennung attribute; GetKSID_xml adds it later.
                    return AddNode(bank, "KSID", "");
                }

                XElement ret = null;
                bool vonBenutzer = false;
                string KsidBankPauschal = "";
                // Ist die KSID vorhanden, wird gesucht ob sie zu dem Benutzername passt
                // sonst wird eine mit leerem Attribut Kennung angelegt
                // Der Loop läuft von 0 an, weil es geraten seien kann, dass ein Eintrag immer ohne Attribut Kennung genutzt wird
                for (int i = 0; i < my_KSID.Count(); i++)
                {
                    // A node with any attribute is expected to carry Kennung; any other attribute
                    // makes .Value throw a NullReferenceException, which the catch turns into
                    // null.
                    if (my_KSID.ToList()[i].HasAttributes)
                    {
                        // ist die KSID dem Benutzernamen zugeordnet? Gibts es also ein Attribut Kennung in der KSID, die dem Benutzer entspricht?
                        if (my_KSID.ToList()[i].Attribute("Kennung").Value == Benutzer)
                        {
                            ret =  my_KSID.ToList()[i];
                            vonBenutzer = true;
                        }
                    }
                    else
                    {
                        // An attribute-less KSID counts as bank-wide; the last non-empty one wins
                        // and seeds a new user node below.
                        if (string.IsNullOrEmpty(my_KSID.ToList()[i].Value) == false)
                            KsidBankPauschal = my_KSID.ToList()[i].Value;
                    }
                }

                // Wenn es keine KSID für den Benutzer gab, wird aus dem Wert der Bank KSID (ohne Attribut) eine neue KSID-Knoten für den Benutzer erzeugt.
                if (vonBenutzer == false)
                {
                    // Adds and saves a user node that copies the bank-wide value, leaving Kennung
                    // to be set by the caller.
                    ret = AddNode(bank, "KSID", KsidBankPauschal);
                }
                return ret;	// KSID-Knoten
            }
            catch (Exception ex)
            {
                Log.Error("HbciConfigFile.GetKSIDNode", ex.ToString());
                return null;	//Nix gefunden
            }
        }

        /// <summary>
        /// Gibt die KSID für den User zurück
        /// </summary>
        /// <param name="BLZ">BLZ der Bank</param>
        /// <param name="Benutzer">Name des Benutzers</param>
        /// <returns>Kundensystem ID falls vorhanden, sonst leerer String</returns>
        public static string GetKSID_xml(string BLZ, string Benutzer)
        {
            try
            {
                XElement ksidNode = GetKSIDNode(BLZ, Benutzer);
                if (ksidNode != null)
                {
                    // Tags an untagged node with this user so the next lookup finds it by user.
                    if (ksidNode.HasAttributes == false)    // Wenn kein Name zu diesem Konto gehört, wird einer angelegt!
                    {
                        ksidNode.SetAttributeValue("Kennung", Benutzer);
                        Save();
                    }
                    return ksidNode.Value;	//KSID zurückgeben
                }
                else
                    return "";	//Keine Node vorhanden
            }
            catch (Exception ex)
            {
                Log.Error("HbciConfigFile.GetKSID", ex.ToString());
                return "";
            }
        }


        /// <summary>
        /// Schreibt die KSID für einen User in die XML-Datei
        /// </summary>
        /// <param name="BLZ">BLZ der Bank</param>
        /// <param name="Benutzer">Name des Benutzers</param>
        /// <param name="KSID">Eindeutige Kundensystem ID</param>        
        public static void SetKSID_xml(string BLZ, string Benutzer, string KSID)
        {
            try
            {
                XElement ksidNode = GetKSIDNode(BLZ, Benutzer); //Vorhandene Node holen
                if (ksidNode == null)
                {
                    // GetKSIDNode returns null only on error, so this retry may fail the same way
                    // and end in the outer catch.
                    ksidNode = AddNode(GetBankNode(BLZ), "KSID", "");    //knoten anlegen
                }

                //Wert setzen und speichern
                ksidNode.SetAttributeValue("Kennung", Benutzer);
                ksidNode.Value = KSID;
                Save();
            }
            catch (Exception ex)
            {
                Log.Error("HbciConfigFile.SetKSID", ex.ToString());
            }
        }
        #endregion


        #region /// Signatur ID ///

        /// <summary>
        /// Gibt den Knoten zur Systembenutzer-ID für bestimmten User zurück
        /// Der Knoten wird angelegt, falls nicht vorhanden
        /// Falls ein User nicht angegeben ist, wird der Knoten direkt dem Banknode hinzugefügt.
        /// Falls ein User für diese BLZ nicht gefunden wird, wird ein neuer Userknoten angelegt.
        /// </summary>        
        /// <param name="BLZ">BLZ einer Bank</param>
        /// <param name="Benutzer">Benutzer</param>
        /// <returns>Knoten zur Signatur ID</returns>
        private static XElement GetSigIDNode(string BLZ, string Benutzer)
        {
            // Finds or creates Benutzer/Kennung under the bank, then its SigID, which starts at
            // "1". Each creation is saved.
            try
            {
                CheckValidXML();
                //Knoten mit der BLZ holen
                XElement myBank = GetBankNode(BLZ);

                //Userknoten holen
                IEnumerable<XElement> my_SigID = from b in myBank.Elements("Benutzer") where b.Element("Kennung").Value == Benutzer select b;
                XElement usr;
                if (my_SigID.Count() == 0)    // User für diese BLZ nicht vorhanden, also anlegen
                {
                    usr = new XElement("Benutzer", new XElement("Kennung", Benutzer));
                    myBank.Add(usr);
                    Save();
                }
                else
                    usr = my_SigID.FirstOrDefault();

                //Wenn Knoten SigID nicht vorhanden ist, wird er angelegt
                IEnumerable<XElement> mySigID = from s in usr.Elements() where s.Name == "SigID" select s;
                if (mySigID.Count() == 0)
                {
                    return AddNode(usr, "SigID", "1");
                }
                else
                    return mySigID.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Error("HbciConfigFile.GetSigIDNode", ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Gibt die SignaturID in Abhängigkeit von der BLZ und dem angegebenen Benutzer zurück.
        /// </summary>
        /// <param name="BLZ">BLZ der Bank</param>
        /// <param name="Benutzer">Name des Benutzers</param>
        /// <returns>Signatur ID-Wert</returns>
        public static int GetSigID_xml(string BLZ, string Benutzer)
        {
            try
            {
                XElement sigIDNode = GetSigIDNode(BLZ, Benutzer);
                // On a null node or a non-numeric value, the catch returns 1, the same as a new
                // node.
                return int.Parse(sigIDNode.Value);
            }
            catch (Exception ex)
            {
                Log.Error("HbciConfigFile.GetSigID", ex.ToString());
                return 1;
            }
        }

        /// <summary>
        /// Speichert die SignaturID Eines Benutzers bei einer Bank in die XML-Datei.
        /// </summary>
        /// <param name="BLZ">BLZ der Bank</param>
        /// <param name="Benutzer">Name des Benutzers</param>
        /// <param name="SignaturID">Signatur ID, die gesichert werden soll</param>
        public static void SetSigID_xml(string BLZ, string Benutzer, int SignaturID)
        {
            try
            {
                XElement sigIDNode = GetSigIDNode(BLZ, Benutzer);
                sigIDNode.Value = SignaturID.ToString();
                Save();
            }
            catch (Exception ex)
            {
                Log.Error("HbciConfigFile.SetSigID", ex.ToString());
            }
        }

        /// <summary>
        /// Eröht die bekannte SignaturID eines/s Nutzer/s an einer bestimmten BLZ.
        /// </summary>
        /// <param name="BLZ">BLZ der Bank</param>
        /// <param name="Benutzer">Name des Nutzers</param>
        public static void IncrementSigID(string BLZ, string Benutzer)
        {
            try
            {
                XElement sigIDNode = GetSigIDNode(BLZ, Benutzer);
                int ID = int.Parse(sigIDNode.Value);
                ID += 1;
                // Saved at once, so the next GetBankNode reload keeps the new value.
                sigIDNode.Value = ID.ToString();
                Save();
            }
            catch (Exception ex)
            {
                Log.Error("HbciConfigFile.IncSigID", ex.ToString());
            }
        }

        #endregion


        /// <summary>
        /// Gibt den Knoten mit der angegebenen BLZ zurück.
        /// Der Bankenknoten wird angelegt, falls er noch nicht vorhanden ist.
        /// </summary>
        /// <param name="BLZ">Bankleitzahl</param>
        /// <returns>Knoten mit der angegebenen BLZ</returns>
        private static XElement GetBankNode(string BLZ)
        {
            try
            {
                // Reloads the file on every call, discarding any unsaved change in m_config.
                // Nodes fetched before this call belong to the old tree.
                m_config = XElement.Load(ConfigFileName());
                CheckValidXML();
                IEnumerable<XElement> my_blz = from bank in m_config.Descendants("Bank") where bank.Element("BLZ").Value == BLZ select bank;
                if (my_blz.Count() == 0)    // Kein Eintrag für die BLZ vorhanden
                {
                    XElement newNode = new XElement("Bank", new XElement("BLZ", BLZ));
                    XElement banken = m_config.Descendants("Banken").FirstOrDefault();
                    // Expects a Banken element; without one, banken is null, Add throws, and the
                    // method returns null.
                    banken.Add(newNode);
                    Save();
                    return newNode;
                }
                else
                    return my_blz.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Error("HbciConfigFile.GetBankNode", ex.ToString());
                return null;
            }
        }


        public static void SetXmlPath(string path)
        {
            _pathNeu =  path;
        }

        #region // Private ///	
        private static XElement m_config = null;
        

        /// <summary>
        /// Gibt den Namen der Config Datei zurück
        /// </summary>
        /// <returns>Config Dateiname. Leer bei Fehler</returns>
        private static string ConfigFileName()
        {
            try
            {
                string old_FileName = Path.Combine(_pathNeu, "HbciConfig.xml");

                return old_FileName;
            }
            catch (Exception ex)
            {
                Log.Error("HbciConfigFile.FileName", ex.ToString());
                return "";
            }
        }
 

        /// <summary>
        /// Fügt einen neuen Knoten hinzu und speichert danach die Konfiguration
        /// </summary>
        /// <param name="parent">Eltern Element auf das der neue Knoten geschrieben wird</param>
        /// <param name="name">Name des neuen Knotens</param>
        /// <param name="value">Wert der im Knoten geschrieben werden soll</param>
        /// <returns>Der neue Knoten</returns>
        private static XElement AddNode(XElement parent, string name, string value)
        {
            XElement tmp = new XElement(name, value);
            parent.Add(tmp);
            Save();
            return tmp;
        }

        /// <summary>
        /// Erstellt die Konfigurationsdatei
        /// </summary>
        private static void MakeXML()
        {
            // Configuration shape: HbciConfig > Banken > Bank(BLZ, KSID*, Benutzer(Kennung,
            // SigID)).
            m_config = new XElement(ROOT_NODE, new XElement("Banken"));
            Save();
        }

        /// <summary>
        /// Prüft ob die Konfigurationsdatei korrekt ist.
        /// </summary>
        private static void CheckValidXML()
        {
            if (m_config == null)
                MakeXML();
            else
            {
                // A file whose root is not HbciConfig is replaced by an empty configuration and
                // saved, losing its content.
                if (m_config.Name != ROOT_NODE)
                    MakeXML();
            }
        }
       #endregion
        #endregion
    }
}
