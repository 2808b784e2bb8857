/*
 * Loads the demo payees from DemoDaten.xml in the fixed data folder into the Daten list, one entry
 * per Empfaenger element. Parse has to run before Item, because Daten stays null until then. Each
 * call starts a fresh list. Child elements are matched by name without case. Repeated VWZ elements
 * are joined with tabs, while other repeated fields keep the last value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Mibelix.Banco.Exe.DemoDaten
{
    class clsDemoEmpf
    {

        public List<clsDemoEmpfDaten> Daten;

        
        public void Parse()
        {            
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver the document resolves no external entities or DTDs.
            xmlDoc.XmlResolver = null;
            // The file name is appended directly, so PathFixData has to end with a path separator.
            xmlDoc.Load(Global.PathFixData + "DemoDaten.xml");
            Daten = new List<clsDemoEmpfDaten>();
            ParseDaten(xmlDoc);
        }

        private void ParseDaten(XmlDocument xml)
        {
            // Finds Empfaenger elements at any depth and adds them in document order.
            XmlNodeList list = xml.GetElementsByTagName("Empfaenger");
            foreach (XmlNode node in list)
            {
                ParseEmpf(node);
            }
            
        }

        private void ParseEmpf(XmlNode node)
        {
            clsDemoEmpfDaten Hit = new clsDemoEmpfDaten();
            foreach (XmlNode n in node.ChildNodes)
            {
                switch (n.Name.ToUpper())
                {
                    case "NAME":
                        Hit.Name = n.InnerText;
                        break;
                    case "VWZ":
                        // The first VWZ sets the text and each further one is appended after a
                        // tab. Empty or whitespace-only text counts as not yet set.
                        if(string.IsNullOrWhiteSpace(Hit.Vwz))
                            Hit.Vwz = n.InnerText;
                        else
                            Hit.Vwz = Hit.Vwz + "\t" + n.InnerText;
                        break;
                    case "BETRAG":
                        Hit.Betrag = n.InnerText;
                        break;
                    case "WÄHRUNG":
                        Hit.Währung = n.InnerText;
                        break;
                    // BLZ is stored in BIC and KONTO in IBAN. Unknown element names are ignored.
                    case "BLZ":
                        Hit.BIC = n.InnerText;
                        break;
                    case "KONTO":
                        Hit.IBAN = n.InnerText;
                        break;
                    case "KATEGORIE":
                        Hit.Kategorie = Mibelix.Banco.Procs.MibelixProcs.StringToInt( n.InnerText);
                        break;
                    case "GVCODE":
                        Hit.GVCode = n.InnerText;
                        break;
                    case "MONAT":
                        Hit.Monat = Mibelix.Banco.Procs.MibelixProcs.StringToInt(n.InnerText);
                        break;
                    case "TURNUS":
                        Hit.Turnus = Mibelix.Banco.Procs.MibelixProcs.StringToInt(n.InnerText);
                        break;
                    case "VAR":
                        Hit.Var = Mibelix.Banco.Procs.MibelixProcs.StringToInt(n.InnerText);
                        break;
                }
                
            }
            Daten.Add(Hit);
        }


        /// <summary>
        /// An index at or beyond Count returns null. A negative index throws from the list indexer.
        /// </summary>
        public clsDemoEmpfDaten Item(int Index)
        {
            if (Index < Daten.Count)
                return Daten[Index];
            else
                return null;
            
        }
    }

    
}
