/*
 * Carries the licence check figures reported by the server and builds the German notices shown
 * when more installations are in use than were bought. The counts are plain settable properties,
 * and the text properties recompute from them on every read. Each text switches between workplace
 * and USB-stick wording via BralaLia.IsUSBVersion. Sekunden turns the number of earlier notices
 * into a closing delay, which SekundenMsgText announces and SekundenText shows with
 * SekundenUebrig.
 */
using Mibelix.Banco.Option;
using System.Windows;

namespace Mibelix.Banco.Comm
{
    public class clsLizenzInfo
    {
        public int AnzGenutzt { get; set; } = 0;
        public int PlaetzeServer { get; set; } = 0;
        public int Tage { get; set; } = 0;
        public string PreisProPlatz { get; set; }
        public bool HasInfo { get; set; } = false;
        public string Meldung { get; set; }
        public bool IsNeuerPC { get; set; } = false;
        public bool Terminalserver { get; set; } = false;
        public int AnzahlAilizServer { get; set; } = 0;
        public int SekundenUebrig { get; set; } = 0;

        public mibelixCommState RegVer { get; set; }
        public int Module { get; set; }

        public string KaufenText
        {
            get
            {
                // Extra places to buy are places in use minus places bought; for example, 5 used
                // and 3 bought gives 2 with plural wording, while 0 or less returns an empty text.
                int Zusatz = AnzGenutzt - PlaetzeServer;
                string platztext = "Arbeitsplatz";
                string pl1 = "Arbeitsplätze (Installationen)";
                if (BralaLia.IsUSBVersion)
                {
                    platztext = "USB-Stick";
                    pl1 = "USB-Sticks";
                }
                if (Zusatz <= 0)
                {
                    return "";
                }
                string r;
                if (Zusatz == 1)
                {
                    r = " zusätzlichen Arbeitsplatz";
                    
                }
                else
                {
                    r = " zusätzliche Arbeitsplätze";
                }

                return "Bitte prüfen Sie, ob Sie diese " + pl1 + " alle weiternutzen möchten." + System.Environment.NewLine + "Falls ja, kaufen Sie bitte " + Zusatz.ToString() + r + " für nur " + PreisProPlatz + " Euro pro " + platztext + ".";
            }
        }
        public string PlaetzeText
        {
            get
            {
                // Branch order decides the message: a new PC takes precedence over a terminal
                // server, which takes precedence over the general overuse text.
                if (IsNeuerPC)
                {
                    string r = BralaLia.GetSetting(BralaLia.mibelixSettings.AnzPlaetzeMsgText);
                    string text;
                    
                    // Subtracts one so the count covers only installations other than the new PC;
                    // for example, AnzGenutzt 3 gives "2 Arbeitsplätzen".
                    int z1 = AnzGenutzt - 1;
                    // Singular wording is used only for exactly one; zero also takes the plural
                    // form.
                    if (z1 == 1)
                    {
                        text = " Arbeitsplatz";
                    }
                    else
                    {
                        text = " Arbeitsplätzen";
                    }
                    return "Sie möchten " + r + " auf einem neuen PC freischalten, haben laut unserem Server aber in den letzten " + Tage.ToString() + " Tagen " + r + " bereits auf " + z1.ToString() + text + " genutzt.";
                }
                else if (Terminalserver)
                {
                    return "Sie nutzen MIBELIX-BanCo auf einem Terminalserver, haben aber nicht genügend Lizenzen, um MIBELIX-BanCo auf " + AnzGenutzt.ToString() + " PCs gleichzeitig zu nutzen.";
                }
                else
                {
                    if (BralaLia.IsUSBVersion)
                    {
                        return "Laut unserem Server haben Sie in den letzten " + Tage.ToString() + " Tagen " + BralaLia.GetSetting(BralaLia.mibelixSettings.AnzPlaetzeMsgText) + " aber auf " + AnzGenutzt.ToString() + " USB-Sticks genutzt.";
                    }
                    else
                    return "Laut unserem Server haben Sie in den letzten " + Tage.ToString() + " Tagen " + BralaLia.GetSetting(BralaLia.mibelixSettings.AnzPlaetzeMsgText) + " aber auf " + AnzGenutzt.ToString() + " Arbeitsplätzen (Installationen) genutzt.";
                }
            }
        }

        public int Sekunden
        {
            get
            {
                // The delay is one second per five earlier notices, using integer division and
                // capped at 100. For example, 37 notices give 7 seconds, and 600 would give 120
                // but are capped to 100.
                int z = AnzahlAilizServer / 5;
                if (z > 100)
                    z = 100;
                return z;
            }
        }
        public string SekundenMsgText
        {
            get
            {
                return "Diesen Lizenz-Hinweis haben Sie bereits " + AnzahlAilizServer.ToString() + " Mal für diese Installation erhalten.\n\nDeshalb kann dieser Hinweis jetzt erst nach "
                    + Sekunden.ToString() + " Sekunden geschlossen werden.\n\nBitte kaufen Sie weitere Plätze.\nSie können jetzt sofort weitere Plätze dazukaufen.";
            }
        }
        public string SekundenText
        {
            get
            {
                // This class never changes SekundenUebrig, so the text shows whatever value was
                // last assigned.
                return "Diese Meldung kann in " + SekundenUebrig.ToString() + " Sekunden geschlossen werden.";
            }

        }
        /// <summary>
        /// regVer is inserted as given, so the caller supplies the tier name. Singular wording is
        /// used only when exactly one place was bought.
        /// </summary>
        public string StatusText(string regVer)
        {
            string x;

            if (BralaLia.IsUSBVersion)
            {
                if (PlaetzeServer == 1)
                {
                    x = " USB-Stick";
                }
                else
                {
                    x = " USB-Sticks";
                }
            }
            else
            {
                if (PlaetzeServer == 1)
                {
                    x = " Arbeitsplatz (Installation)";
                }
                else
                {
                    x = " Arbeitsplätzen (Installationen)";
                }
            }
            return "Sie haben eine Lizenz für die " + regVer + " für insgesamt " + PlaetzeServer.ToString() + x + " gekauft.";
        }
    }
}
