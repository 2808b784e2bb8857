/*
 * Maps the two enums mibelixSettings and mibelixFlags onto stored option values, reading and
 * writing string settings and boolean flags. Most values live in a serializer object graph with a
 * machine-wide part (AllUsers) and a current-user part (CurUser.Option). SetSerialize must run
 * first to install the serializer and the path set. The getters return an empty string or false
 * while no serializer is set, whereas the setters use it at once. Some keys bypass the serializer:
 * folder paths come from the path object, version data from Version.ini in the fixed-data folder,
 * and one flag from USB.ini in the root folder. Keys without a case in a method show a message box
 * and return an empty string or false, or change nothing.
 */
using System;
using System.Windows;
using Mibelix.Banco.Serialize;
using System.IO;

namespace Mibelix.Banco.Option {
    using mibelixSettings = BralaLia.mibelixSettings;
    using mibelixFlags = BralaLia.mibelixFlags;

    /// <summary>
    /// All state is static, so one serializer and one path set serve the whole process, and every
    /// caller reads and writes the same option objects.
    /// </summary>
    static class MibelixConfig {
        /// <summary>
        /// Serializer whose AllUsers part holds machine-wide values and whose CurUser.Option part
        /// holds per-user values. It stays null until SetSerialize runs. GetSetting and GetFlag
        /// test for that; SetSetting and SetFlag dereference it without a test.
        /// </summary>
        private static MibelixSerializer mSerialise;
        /// <summary>
        /// Folder set used for Root, FixData, CurUser, AllUser and Skin. Every path built in this
        /// class appends a file or folder name directly, as in Skin + "Images\\info.jpg", so those
        /// paths are only valid if these values end in a backslash.
        /// </summary>
        private static MibelixPaths mPath;

        /// <summary>
        /// Installs both objects together. The getters and setters fetch the setting and flag
        /// objects again on each call instead of caching them, so a later call with a new
        /// serializer takes effect on the next read or write.
        /// </summary>
        public static void SetSerialize(MibelixSerializer serialize, MibelixPaths path) {
            MibelixConfig.mSerialise = serialize;
            // GetSetting's path, image and version cases read mPath without consulting mSerialise,
            // so they depend only on this assignment.
            MibelixConfig.mPath = path;
        }


        /// <summary>
        /// Returns the string value for a settings key. It first picks the backing object by enum
        /// range. A single switch then returns one of: a stored property, a folder from mPath, a
        /// value read from Version.ini, a constant, or a derived folder. At most one of curSet and
        /// aSet is filled, never both. Keys outside both ranges get neither, so their cases must
        /// not touch them.
        /// </summary>
        public static string GetSetting(mibelixSettings sett) {
            // Both stay null unless the range test below assigns one. Each case may only use the
            // object that its key's range selects.
            Settings curSet = null;
            Mibelix.Banco.Serialize.AllUsers.Settings aSet = null;

            // Which backing store is read depends on the numeric order of the enum members.
            // Members from OptTANSize through PathUserData are machine-wide settings, and members
            // from StartSeite on are per-user settings. Reordering or inserting enum members changes
            // which store is consulted.
            if ((sett >= mibelixSettings.OptTANSize) && (sett <= mibelixSettings.PathUserData)) {
                // With no serializer yet, keys in the machine-wide range return an empty string
                // without reaching the switch. That includes PathUserData, which is the upper
                // bound of the range.
                if (mSerialise == null) return "";
                // aSet is the AllUsers.Setting object, shared across users rather than held per
                // user.
                aSet = mSerialise.AllUsers.Setting;

            } else if (sett >= mibelixSettings.StartSeite) {
                // Same guard for per-user keys: before SetSerialize they read as an empty string,
                // which callers cannot tell apart from a stored empty value.
                if (mSerialise == null) return "";
                // curSet is the current user's Option.Setting object, looked up on this call
                // rather than kept in a field.
                curSet = mSerialise.CurUser.Option.Setting;
            }
            

            // Every case returns, so no case falls through. A key missing here ends in the default
            // branch.
            switch (sett) {
                // The five path keys return the folders held in mPath unchanged, with no existence
                // check and no trailing-separator handling.
                case mibelixSettings.PathRoot:
                    return MibelixConfig.mPath.Root;
                case mibelixSettings.PathFixData:
                    return MibelixConfig.mPath.FixData;
                // PathAppData maps to mPath.CurUser. This is the same folder that PdfPath,
                // GutLas_Path and GetPathUserData fall back on when their stored value is blank.
                case mibelixSettings.PathAppData:
                    return MibelixConfig.mPath.CurUser;
                case mibelixSettings.PathAllUser:
                    return MibelixConfig.mPath.AllUser;
                case mibelixSettings.PathSkin:
                    return MibelixConfig.mPath.Skin;
 
                // Version prefers the beta entry of Version.ini and falls back to the release
                // entry; see ReadVersion for a traced example.
                case mibelixSettings.Version:
                    return MibelixConfig.ReadVersion();
                // UpdateDate is returned exactly as the INI file holds it, with no date parsing,
                // so its format is whatever the file contains.
                case mibelixSettings.UpdateDate:
                    return MibelixConfig.ReadUpdateDate();
                // VersionBeta carries a " Beta" suffix when the entry is set, while VersionReal is
                // the bare Version entry without any suffix.
                case mibelixSettings.VersionBeta:
                    return MibelixConfig.ReadBetaVersion();
                case mibelixSettings.VersionReal:
                    return MibelixConfig.ReadRealVersion();
                // The registration state is returned as its integer value rendered in decimal. For
                // example, a state whose numeric value is 2 yields "2", so callers compare
                // numbers, not member names.
                case mibelixSettings.RegVer:
                    int reg = (int)clsFreischalt.RegState;
                    return reg.ToString();
                case mibelixSettings.BanCoName:
                    // The display name is built from a fixed suffix, giving "MIBELIX-BanCo 10".
                    return "MIBELIX-BanCo " + 10.ToString();
                // The short name is the same text as BanCoName without the numeric suffix.
                case mibelixSettings.BanCoKurzName:
                    return "MIBELIX-BanCo";
                // The three image keys share GetImageFile, which picks the file by the same key.
                // All three build on the Skin folder, so a different Skin path moves all of them
                // at once.
                case mibelixSettings.ImgAssBackg:
                    return MibelixConfig.GetImageFile(sett);
                case mibelixSettings.ImgInfo:
                    return MibelixConfig.GetImageFile(sett);
                case mibelixSettings.ImgStart:
                    return MibelixConfig.GetImageFile(sett);
                // PathUserData is not returned raw. GetPathUserData applies the default folder,
                // adds a trailing backslash and may create the folder, so reading this key can
                // touch the file system.
                case mibelixSettings.PathUserData:
                    return MibelixConfig.GetPathUserData();
                // DefaultBLZ and the OptTAN keys read the machine-wide aSet. They therefore yield
                // a value only when their enum position lies in the OptTANSize to PathUserData
                // range that assigns it.
                case mibelixSettings.DefaultBLZ:
                    return aSet.DefaultBLZ;
                case mibelixSettings.OptTANSize:
                    return aSet.OptTANSize;
                case mibelixSettings.OptTANType:
                    return aSet.OptTANType;
                case mibelixSettings.OptTANSpeed:
                    return aSet.OptTANSpeed;
                // PdfPath goes through mSerialise directly rather than curSet. An empty or
                // whitespace value falls back to the current user's folder. The result is always
                // passed through BralaLia.GetFullPath.
                case mibelixSettings.PdfPath:
                    // For example, a stored "" or "   " becomes mPath.CurUser before resolution,
                    // while any non-blank stored text is handed on exactly as written.
                    string  pdf = mSerialise.CurUser.Option.Setting.PdfPath;
                    if (string.IsNullOrWhiteSpace(pdf)) {
                        pdf = mPath.CurUser;
                    }

                    return BralaLia.GetFullPath (pdf);

                // From here each case returns the current user's stored string from curSet
                // unchanged. No default, trimming or validation is applied, so an unset property
                // comes back as whatever the serializer holds for it.
                case mibelixSettings.LogZeitraum:
                    return curSet.LogZeitraum;
                case mibelixSettings.StartSeite:
                    return curSet.StartSeite;
                case mibelixSettings.LetzteSeite:
                    return curSet.LetzteSeite;
                // AktivKontoID is kept as a string like every other setting; this method does no
                // numeric conversion.
                case mibelixSettings.AktivKontoID:
                    return curSet.AktivKontoID;
                case mibelixSettings.UmsAbfrageAb:
                    return curSet.UmsAbfrageAb;
                // The Zahl keys and Skonto map one to one onto curSet properties of the same name
                // and are returned as plain text.
                case mibelixSettings.ZahlUebTabelle:
                    return curSet.ZahlUebTabelle;
                case mibelixSettings.Skonto:
                    return curSet.Skonto;
                case mibelixSettings.ZahlTabZusatz:
                    return curSet.ZahlTabZusatz;
                case mibelixSettings.ZahlSplitPos :
                    return curSet.ZahlSplitPos;
                // The Backup setting keys are plain per-user strings here. Counts such as BackupNr
                // and BackupAnz are not parsed or range-checked by this method.
                case mibelixSettings.PathBackup :
                    return curSet.PathBackup;
                case mibelixSettings.BackupNr :
                    return curSet.BackupNr;
                case mibelixSettings.BackupAnz :
                    return curSet.BackupAnz;
                case mibelixSettings.BackupManLast :
                    return curSet.BackupManLast;
                case mibelixSettings.BackupWarn :
                    return curSet.BackupWarn;
                case mibelixSettings.PathBackupMan :
                    return curSet.PathBackupMan;
                case mibelixSettings.BackupPathKompl :
                    return curSet.BackupPathKompl;
                // UmsRegelAnwAuf and DruckLayout are returned as stored text; any interpretation
                // of their values happens outside this method.
                case mibelixSettings.UmsRegelAnwAuf :
                    return curSet.UmsRegelAnwAuf;
                case mibelixSettings.DruckLayout :
                    return curSet.DruckLayout;
                // AutoAbrufArt, AutoAbrufTurnus and AutoAbrufDatum are three independent strings.
                // AutoAbrufDatum in particular is not parsed as a date here.
                case mibelixSettings.AutoAbrufArt :
                    return curSet.AutoAbrufArt;
                case mibelixSettings.AutoAbrufTurnus :
                    return curSet.AutoAbrufTurnus;
                case mibelixSettings.AutoAbrufDatum :
                    return curSet.AutoAbrufDatum;
                // The EBICS MT940 path and format are separate per-user strings. The flags
                // EbicsMT940Save and EbicsMT940Replace live in the flag object and are handled by
                // GetFlag instead.
                case mibelixSettings.EbicsMT940Pfad :
                    return curSet.EbicsMT940Pfad;
                case mibelixSettings.EbicsMT940Format :
                    return curSet.EbicsMT940Format;
                // The Ex and Im keys below map one to one onto curSet properties of the same name,
                // up to the two renamed keys further down.
                case mibelixSettings.ExQIFPath :
                    return curSet.ExQIFPath;
                case mibelixSettings.ExDTAPathEx :
                    return curSet.ExDTAPathEx;
                case mibelixSettings.ExDTAPathIm :
                    return curSet.ExDTAPathIm;
                case mibelixSettings.ExADOPath :
                    return curSet.ExADOPath;
                case mibelixSettings.ExADOAutoPath :
                    return curSet.ExADOAutoPath;
                case mibelixSettings.ExUmsCSVPathEx :
                    return curSet.ExUmsCSVPathEx;
                case mibelixSettings.ExUmsCSVPathIm :
                    return curSet.ExUmsCSVPathIm;
                case mibelixSettings.ExKontoKompl :
                    return curSet.ExKontoKompl;
                case mibelixSettings.ExMT940Path :
                    return curSet.ExMT940Path;
                case mibelixSettings.ExCSVPath :
                    return curSet.ExCSVPath;
                case mibelixSettings.ExDepotPath :
                    return curSet.ExDepotPath;
                case mibelixSettings.ExPathArchiv :
                    return curSet.ExPathArchiv;
                case mibelixSettings.ExPathTAN :
                    return curSet.ExPathTAN;
                case mibelixSettings.ExXMLPath :
                    return curSet.ExXMLPath;
                case mibelixSettings.ExOFXPath :
                    return curSet.ExOFXPath;
                case mibelixSettings.ExDATEVPath :
                    return curSet.ExDATEVPath;
                // ExCSVTrennz is returned verbatim, so an empty value, whitespace or several
                // characters pass through unchanged.
                case mibelixSettings.ExCSVTrennz :
                    return curSet.ExCSVTrennz;
                case mibelixSettings.ExDTIPathIm :
                    return curSet.ExDTIPathIm;
                case mibelixSettings.ImXMLFile :
                    return curSet.ImXMLFile;

                case mibelixSettings.ImQIFFile :
                    return curSet.ImQIFFile;
                case mibelixSettings.ImMT940File :
                    return curSet.ImMT940File;
                case mibelixSettings.ImCSVFile :
                    return curSet.ImCSVFile;
                case mibelixSettings.ImCAMTFile :
                    return curSet.ImCAMTFile;
                case mibelixSettings.ImXMLCopyPath :
                    return curSet.ImXMLCopyPath;
                case mibelixSettings.ExCSVFile :
                    return curSet.ExCSVFile;
                case mibelixSettings.ExMT940File :
                    return curSet.ExMT940File;
                case mibelixSettings.ExQIFFile :
                    return curSet.ExQIFFile;
                case mibelixSettings.ExDATEVFile :
                    return curSet.ExDATEVFile ;
                case mibelixSettings.ExCamtFile:
                    return curSet.ExCamtFile;
                // The Menu keys, including MenuFontSize, are stored as text; no numeric parsing
                // takes place here.
                case mibelixSettings.MenuFavs:
                    return curSet.MenuFavs;
                case mibelixSettings.MenuAutoEntries:
                    return curSet.MenuAutoEntries;
                case mibelixSettings.MenuFontSize:
                    return curSet.MenuFontSize;
                // Two keys map to properties with different names: XF_MibelixUmsatzXLSExportPath
                // reads ExExcelPath, and AllOpt_PfadImExOFX reads ImOFXFile. SetSetting uses the
                // same pairs, so renaming either side must be mirrored in both methods.
                case mibelixSettings.XF_MibelixUmsatzXLSExportPath:
                    return curSet.ExExcelPath;
                case mibelixSettings.AllOpt_PfadImExOFX:
                    return curSet.ImOFXFile;
                // InstallDatum is returned as stored text; no date parsing is done here.
                case mibelixSettings.InstallDatum:
                    return curSet.InstallDatum;
                // Datenordner des Web-Scrapings; leer heißt Benutzerordner (wie PdfPath).
                case mibelixSettings.ssc_BearbeiterTaMa:
                    // Unlike PdfPath and GutLas_Path, this result is not passed through
                    // BralaLia.GetFullPath. The fallback applies only when reading, because
                    // SetSetting stores the raw value.
                    return string.IsNullOrWhiteSpace(curSet.SscBearbeiter) ? mPath.CurUser : curSet.SscBearbeiter;
                // Wie PdfPath: leer heißt Benutzerordner, Ergebnis immer als voller Pfad.
                case mibelixSettings.GutLas_Path:
                    // SammellaufPfad is the property behind the GutLas_Path key, and SetSetting
                    // writes the same property.
                    string sammel = curSet.SammellaufPfad;
                    if (string.IsNullOrWhiteSpace(sammel)) {
                        sammel = mPath.CurUser;
                    }

                    return BralaLia.GetFullPath(sammel);

            // Any key without a case shows a modal message box and yields an empty string, once
            // per call. When mSerialise is null, keys in either range return "" earlier and never
            // reach this dialog.
            default:
                System.Windows.MessageBox.Show("Setting " + sett.ToString() + " wird nicht gelesen", "Option_MibelixConfig");
                return "";
            }
        }

        /// <summary>
        /// Writes a string setting into the in-memory option objects. Nothing here saves them, so
        /// persistence depends on whatever later stores the serializer's state. Only stored keys
        /// have cases. Paths, version data, names, image files and DefaultBLZ fall to the default
        /// and are not written.
        /// </summary>
        public static void SetSetting(mibelixSettings mibelixSet, string sValue) {
            // Both objects are fetched before the switch for every key, so SetSerialize must have
            // installed a serializer, with both parts present, before any call.
            Settings curSet = mSerialise.CurUser.Option.Setting;
            Mibelix.Banco.Serialize.AllUsers.Settings aSet = mSerialise.AllUsers.Setting;

               // Unlike GetSetting, there is no range test here. Each case names its target object
               // itself, so a key's enum position does not affect where it is written.
               switch (mibelixSet) {

                // OptTANSize, OptTANType, OptTANSpeed and PathUserData go to the AllUsers object,
                // so the new value is seen through every user's GetSetting call.
                case mibelixSettings.OptTANSize :
                    aSet.OptTANSize = sValue;
                    break;
                case mibelixSettings.OptTANType :
                    aSet.OptTANType = sValue;
                    break;
                case mibelixSettings.OptTANSpeed :
                    aSet.OptTANSpeed = sValue;
                    break;
                // PathUserData is stored raw. The trailing backslash, default folder and folder
                // creation are applied only when GetSetting reads it through GetPathUserData. For
                // example, storing "D:\Bank" reads back as "D:\Bank\".
                case mibelixSettings.PathUserData :
                    aSet.PathUserData = sValue;
                    break;
                // PdfPath is stored as given. An empty value reads back as the resolved
                // current-user folder, so a read after a write need not return the written text.
                case mibelixSettings.PdfPath :
                    curSet.PdfPath = sValue;
                    break;
                // From here each case copies sValue into the current user's Setting property.
                // Apart from the renamed pairs below, the property has the same name as the key.
                case mibelixSettings.LogZeitraum :
                    curSet.LogZeitraum = sValue;
                    break;
                case mibelixSettings.MenuFavs:
                    curSet.MenuFavs = sValue;
                    break;
                case mibelixSettings.MenuAutoEntries:
                    curSet.MenuAutoEntries = sValue;
                    break;
                case mibelixSettings.MenuFontSize:
                    curSet.MenuFontSize = sValue;
                    break;
                case mibelixSettings.StartSeite :
                    curSet.StartSeite = sValue;
                    break;
                case mibelixSettings.LetzteSeite :
                    curSet.LetzteSeite = sValue;
                    break;
                case mibelixSettings.AktivKontoID :
                    curSet.AktivKontoID = sValue;
                    break;
                case mibelixSettings.UmsAbfrageAb :
                    curSet.UmsAbfrageAb = sValue;
                    break;
                case mibelixSettings.ZahlUebTabelle :
                    curSet.ZahlUebTabelle = sValue;
                    break;
                case mibelixSettings.Skonto :
                    curSet.Skonto = sValue;
                    break;
                case mibelixSettings.ZahlTabZusatz :
                    curSet.ZahlTabZusatz = sValue;
                    break;
                case mibelixSettings.ZahlSplitPos :
                    curSet.ZahlSplitPos = sValue;
                    break;
                case mibelixSettings.PathBackup :
                    curSet.PathBackup = sValue;
                    break;
                case mibelixSettings.BackupNr :
                    curSet.BackupNr = sValue;
                    break;
                case mibelixSettings.BackupAnz :
                    curSet.BackupAnz = sValue;
                    break;
                case mibelixSettings.BackupManLast :
                    curSet.BackupManLast = sValue;
                    break;
                case mibelixSettings.BackupWarn :
                    curSet.BackupWarn = sValue;
                    break;
                case mibelixSettings.PathBackupMan :
                    curSet.PathBackupMan = sValue;
                    break;
                case mibelixSettings.BackupPathKompl :
                    curSet.BackupPathKompl = sValue;
                    break;
                case mibelixSettings.UmsRegelAnwAuf :
                    curSet.UmsRegelAnwAuf = sValue;
                    break;
                case mibelixSettings.DruckLayout :
                    curSet.DruckLayout = sValue;
                    break;
                case mibelixSettings.AutoAbrufArt :
                    curSet.AutoAbrufArt = sValue;
                    break;
                case mibelixSettings.AutoAbrufTurnus :
                    curSet.AutoAbrufTurnus = sValue;
                    break;
                // AutoAbrufDatum is stored as given; no date format is enforced, so the reader
                // sees exactly this text.
                case mibelixSettings.AutoAbrufDatum :
                    curSet.AutoAbrufDatum = sValue;
                    break;
                case mibelixSettings.EbicsMT940Pfad :
                    curSet.EbicsMT940Pfad = sValue;
                    break;
                case mibelixSettings.EbicsMT940Format :
                    curSet.EbicsMT940Format = sValue;
                    break;
                case mibelixSettings.ExQIFPath :
                    curSet.ExQIFPath = sValue;
                    break;
                case mibelixSettings.ExDTAPathEx :
                    curSet.ExDTAPathEx = sValue;
                    break;
                case mibelixSettings.ExDTAPathIm :
                    curSet.ExDTAPathIm = sValue;
                    break;
                case mibelixSettings.ExADOPath :
                    curSet.ExADOPath = sValue;
                    break;
                case mibelixSettings.ExADOAutoPath :
                    curSet.ExADOAutoPath = sValue;
                    break;
                case mibelixSettings.ExUmsCSVPathEx :
                    curSet.ExUmsCSVPathEx = sValue;
                    break;
                case mibelixSettings.ExUmsCSVPathIm :
                    curSet.ExUmsCSVPathIm = sValue;
                    break;
                case mibelixSettings.ExKontoKompl :
                    curSet.ExKontoKompl = sValue;
                    break;
                case mibelixSettings.ExMT940Path :
                    curSet.ExMT940Path = sValue;
                    break;
                case mibelixSettings.ExCSVPath :
                    curSet.ExCSVPath = sValue;
                    break;
                case mibelixSettings.ExDepotPath :
                    curSet.ExDepotPath = sValue;
                    break;
                case mibelixSettings.ExPathArchiv :
                    curSet.ExPathArchiv = sValue;
                    break;
                case mibelixSettings.ExPathTAN :
                    curSet.ExPathTAN = sValue;
                    break;
                case mibelixSettings.ExXMLPath :
                    curSet.ExXMLPath = sValue;
                    break;
                case mibelixSettings.ExOFXPath :
                    curSet.ExOFXPath = sValue;
                    break;
                case mibelixSettings.ExDATEVPath :
                    curSet.ExDATEVPath = sValue;
                    break;
                // The CSV separator is stored verbatim, including whitespace or several
                // characters, and GetSetting returns it the same way.
                case mibelixSettings.ExCSVTrennz :
                    curSet.ExCSVTrennz = sValue;
                    break;
                case mibelixSettings.ExDTIPathIm :
                    curSet.ExDTIPathIm = sValue;
                    break;
                case mibelixSettings.ImXMLFile :
                    curSet.ImXMLFile = sValue;
                    break;
                case mibelixSettings.ImQIFFile :
                    curSet.ImQIFFile = sValue;
                    break;
                case mibelixSettings.ImMT940File :
                    curSet.ImMT940File = sValue;
                    break;
                case mibelixSettings.ImCSVFile :
                    curSet.ImCSVFile = sValue;
                    break;
                case mibelixSettings.ImCAMTFile :
                    curSet.ImCAMTFile = sValue;
                    break;
                case mibelixSettings.ImXMLCopyPath :
                    curSet.ImXMLCopyPath = sValue;
                    break;
                case mibelixSettings.ExCSVFile :
                    curSet.ExCSVFile = sValue;
                    break;
                case mibelixSettings.ExMT940File :
                    curSet.ExMT940File = sValue;
                    break;
                case mibelixSettings.ExQIFFile :
                    curSet.ExQIFFile = sValue;
                    break;
                case mibelixSettings.ExDATEVFile :
                    curSet.ExDATEVFile = sValue;
                    break;
                case mibelixSettings.ExCamtFile :
                    curSet.ExCamtFile = sValue;
                    break;
                // Same renamed pairs as in GetSetting: XF_MibelixUmsatzXLSExportPath writes
                // ExExcelPath, and AllOpt_PfadImExOFX writes ImOFXFile.
                case mibelixSettings.XF_MibelixUmsatzXLSExportPath :
                    curSet.ExExcelPath = sValue;
                    break;
                case mibelixSettings.AllOpt_PfadImExOFX :
                    curSet.ImOFXFile = sValue;
                    break;
                case mibelixSettings.InstallDatum :
                    curSet.InstallDatum = sValue;
                    break;
                // ssc_BearbeiterTaMa and GutLas_Path store raw text into SscBearbeiter and
                // SammellaufPfad. Their empty-means-user-folder fallbacks exist only on the read
                // side.
                case mibelixSettings.ssc_BearbeiterTaMa :
                    curSet.SscBearbeiter = sValue;
                    break;
                case mibelixSettings.GutLas_Path :
                    curSet.SammellaufPfad = sValue;
                    break;

                // Keys with no stored target land here and show a message box without changing
                // anything.
                default:
                    // The text joins ToString and GetEnumName. For a defined member both give the
                    // name. For a number with no member, ToString gives the digits and GetEnumName
                    // returns null, which concatenates as nothing, so 999 shows "Setting 999 ()
                    // wird nicht gesetzt".
                    System.Windows.MessageBox.Show("Setting " + mibelixSet.ToString() + 
                                                  " (" + typeof(mibelixSettings).GetEnumName(mibelixSet) + ") wird nicht gesetzt", "Option_MibelixConfig");
                    break;
            }
        }



        /// <summary>
        /// Returns a boolean option. LoginAuto is the one key read from the machine-wide AllUsers
        /// flags, and USBShowStart reads USB.ini. All other keys read the current user's
        /// Option.Flag object.
        /// </summary>
        public static bool GetFlag(mibelixFlags mibelixFlag) {
            // This early return covers every key, including USBShowStart, which does not need the
            // serializer. Because the default branch also returns false, the return value alone
            // cannot distinguish a missing serializer, an unknown key and a cleared flag.
            if (mSerialise == null) return false ;

            // Both flag objects are fetched for every key before the switch, so both the AllUsers
            // part and the CurUser.Option part must exist even when the key needs only one.
            Mibelix.Banco.Serialize.AllUsers.Flags aFlag = mSerialise.AllUsers.Flag;
            Flags cFlag = mSerialise.CurUser.Option.Flag;

            switch (mibelixFlag) {
                case mibelixFlags.LoginAuto :
                    return aFlag.AutoLogin;
                case mibelixFlags.USBShowStart:
                    // The flag is true only if the Show entry in section USB of Root + "USB.ini"
                    // equals exactly "1". Values such as "0", "true" or " 1", or a missing entry,
                    // read as false. SetFlag writes "1" or "0" to the same entry.
                    return clsINIFile.ReadIniValue(MibelixConfig.mPath.Root + "USB.ini", "USB", "Show") == "1";
                // The current-user flags follow. Each returns the stored bool of the property with
                // the same name, except for the renamed pairs noted below.
                case mibelixFlags.AuszugInDB:
                    return cFlag.AuszugInDB;
                case mibelixFlags.AuszgKundenInfos:
                    return cFlag.AuszgKundenInfos;
                case mibelixFlags.AuszgAbrufEKP:
                    return cFlag.AuszgAbrufEKP;
                case mibelixFlags.AuswShowNulls:
                    return cFlag.AuswShowNulls;
                case mibelixFlags.AuswVwzDetails:
                    return cFlag.AuswVwzDetails;
                case mibelixFlags.AuswSitzungSave:
                    return cFlag.AuswSitzungSave;
                case mibelixFlags.AuswBuchDetailNotiz:
                    return cFlag.AuswBuchDetailNotiz;
                case mibelixFlags.AnzOptExpert:
                    return cFlag.AnzOptExpert;
                case mibelixFlags.AuszgUseSubDir:
                    return cFlag.AuszgUseSubDir;
                case mibelixFlags.AutoClose:
                    return cFlag.AutoClose;
                case mibelixFlags.AutoAbrufShow:
                    return cFlag.AutoAbrufShow;
                // AutoAbrufFirstShown is read like any other per-user flag; nothing in this class
                // sets it on its own.
                case mibelixFlags.AutoAbrufFirstShown:
                    return cFlag.AutoAbrufFirstShown;
                case mibelixFlags.AutoAbrufAskSend:
                    return cFlag.AutoAbrufAskSend;
                case mibelixFlags.BudgetUmsWarnung:
                    return cFlag.BudgetUmsWarnung;
                case mibelixFlags.BudgetSummeJahr:
                    return cFlag.BudgetSummeJahr;
                case mibelixFlags.CheckCardInserted:
                    return cFlag.CheckCardInserted;
                case mibelixFlags.BelegSammelDetails:
                    return cFlag.BelegSammelDetails;
                case mibelixFlags.DruckBeleg:
                    return cFlag.DruckBeleg ;
                case mibelixFlags.DruckSdoUmsDetails:
                    return cFlag.DruckSdoUmsDetails;
                // DruckKontoinhaber reads the property DruckUmsKontoinhaber, and SetFlag writes
                // the same property.
                case mibelixFlags.DruckKontoinhaber:
                    return cFlag.DruckUmsKontoinhaber;
                case mibelixFlags.DruckBetrFarbig:
                    return cFlag.DruckBetrFarbig;
                case mibelixFlags.DruckUmsKatFull:
                    return cFlag.DruckUmsKatFull ;
                case mibelixFlags.DruckUmsKategorie:
                    return cFlag.DruckUmsKategorie;
                case mibelixFlags.DruckBelegLast:
                    return cFlag.DruckBelegLast;
                case mibelixFlags.DruckDatumUhrzeit :
                    return cFlag.DruckDatumUhrzeit;
                case mibelixFlags.OnlUseSoftPad:
                    return cFlag.OnlUseSoftPad;
                case mibelixFlags.OnlWarnCapsLock:
                    return cFlag.OnlWarnCapsLock;
                case mibelixFlags.ParserLog:
                    return cFlag.ParserLog;
                case mibelixFlags.OnlPinPadShift:
                    return cFlag.OnlPinPadShift;
                case mibelixFlags.OnlPinPadNumbers:
                    return cFlag.OnlPinPadNumbers;
                case mibelixFlags.OnlAbrufSofortSnd:
                    return cFlag.OnlAbrufSofortSnd;
                case mibelixFlags.OnlAbrufMaxTage:
                    return cFlag.OnlAbrufMaxTage;
                case mibelixFlags.OnlShowConnWin:
                    return cFlag.OnlShowConnWin;
                case mibelixFlags.OnlNetLog:
                    return cFlag.OnlNetLog;
                case mibelixFlags.OnlAbrufAlleKonten:
                    return cFlag.OnlAbrufAlleKonten;
                case mibelixFlags.OnlShowMultiMedien:
                    return cFlag.OnlShowMultiMedien;
                case mibelixFlags.OffAuftrFragen:
                    return cFlag.OffAuftrFragen;
                case mibelixFlags.RechCheckFaellig:
                    return cFlag.RechCheckFaellig;
                case mibelixFlags.SammelAssistent: 
                    return cFlag.SammelAssistent;
                case mibelixFlags.SammelEinzelbuchung :
                    return cFlag.SammelEinzelbuchung;
                case mibelixFlags.SammelWiederkFaellig :
                    return cFlag.SammelWiederkFaellig;
                case mibelixFlags.SammelCheckDoppel :
                    return cFlag.SammelCheckDoppel ;
                case mibelixFlags.SaldoAbrufDatum :
                    return cFlag.SaldoAbrufDatum  ;
                case mibelixFlags.SendIfOnline :
                    return cFlag.SendIfOnline;
                case mibelixFlags.ShowAuftragNeu :
                    return cFlag.ShowAuftragNeu;
                case mibelixFlags.ShowMsgKorrekturbuchung :
                    return cFlag.ShowMsgKorrekturbuchung ;
                case mibelixFlags.ShowInsertMedium :
                    return cFlag.ShowInsertMedium;
                case mibelixFlags.SaldoCheck :
                    return cFlag.SaldoCheck;
                case mibelixFlags.ShowTan :
                    return cFlag.ShowTan;
                case mibelixFlags.SendAutoSdo :
                    return cFlag.SendAutoSdo;
                case mibelixFlags.SendAutoUms :
                    return cFlag.SendAutoUms;
                case mibelixFlags.SendAskReq :
                    return cFlag.SendAskReq;
                case mibelixFlags.ShowKIM :
                    return cFlag.ShowKIM;
                case mibelixFlags.UmsNeuShow:
                    return cFlag.UmsNeuShow;
                case mibelixFlags.UmsNeuRead  :
                    return cFlag.UmsNeuRead  ;
                case mibelixFlags.UmsNeuIfExist  :
                    return cFlag.UmsNeuIfExist  ;
                case mibelixFlags.UmsShowOffen :
                    return cFlag.UmsShowOffen  ;
                case mibelixFlags.UmsMehrzeilig :
                     return cFlag.UmsMehrzeilig ;
                case mibelixFlags.UmsAutoResize :
                     return cFlag.UmsAutoResize  ;
                case mibelixFlags.UmsReadManual :
                     return cFlag.UmsReadManual  ;
                case mibelixFlags.UmsShowMT942 :
                     return cFlag.UmsShowMT942 ;
                case mibelixFlags.UmsCheckLas  :
                    return cFlag.UmsCheckLas  ;
                case mibelixFlags .UmsZahlVWZHinzu   :
                    return cFlag.UmsZahlVWZHinzu   ;
                case mibelixFlags .UmsZahlBetragAb   :
                    return cFlag .UmsZahlBetragAb  ;
                case mibelixFlags .UmsDruckSaldo   :
                    return cFlag.UmsDruckSaldo   ;
                case mibelixFlags .UmsBelegRelativ   :
                    return cFlag .UmsBelegRelativ  ;
                case mibelixFlags .UmsPayPalShowAll   :
                    return cFlag .UmsPayPalShowAll  ;
                case mibelixFlags .UmsRegelAssAuto   :
                    return cFlag .UmsRegelAssAuto  ;
                case mibelixFlags .UmsVorKalenderMonat    :
                    return cFlag.UmsVorKalenderMonat ;
                case mibelixFlags .UmsRegelAnwenden    :
                    return cFlag .UmsRegelAnwenden   ;
                case mibelixFlags .UmsDruckAbsteigend    :
                    return cFlag .UmsDruckAbsteigend   ;
                case mibelixFlags .UmsDruckEndToEndId    :
                    return cFlag .UmsDruckEndToEndId   ;
                case mibelixFlags.UsePinPad:
                    return cFlag.UsePinPad;
                     case mibelixFlags.ReminderInTray:
                    return cFlag.ReminderInTray;
                case mibelixFlags.EbicsMT940Save :
                    return cFlag.EbicsMT940Save;
                case mibelixFlags.EbicsMT940Replace :
                    return cFlag.EbicsMT940Replace;
                case mibelixFlags.EbicsTrace :
                    return cFlag.EbicsTrace ;
                case mibelixFlags.EbicsVmk :
                    return cFlag.EbicsVmk;
                case mibelixFlags.SSCShowBrowser :
                    return cFlag.SSCShowBrowser ;
                case mibelixFlags.SSCExtendedLog :
                    return cFlag.SSCExtendedLog ;
                case mibelixFlags.SSCSingleStep :
                    return cFlag.SSCSingleStep  ;
                case mibelixFlags.ZahlAutoComplete :
                    return cFlag.ZahlAutoComplete  ;
                case mibelixFlags.ZahlSaveEmpf :
                    return cFlag.ZahlSaveEmpf   ;
                case mibelixFlags.ZahlEmpfBetrag :
                    return cFlag.ZahlEmpfBetrag   ;
                case mibelixFlags.ZahlShowCtrlWin :
                    return cFlag.ZahlShowCtrlWin   ;
                case mibelixFlags.ZahlUseDefaultKonto :
                    return cFlag.ZahlUseDefaultKonto   ;
                case mibelixFlags.ZahlNeuStop :
                    return cFlag.ZahlNeuStop   ;
                case mibelixFlags.ZahlAutoEPay :
                    return cFlag.ZahlAutoEPay   ;
                case mibelixFlags.ZahlSaveAllEmpfZahl :
                    return cFlag.ZahlSaveAllEmpfZahl   ;
                case mibelixFlags.ZahlFocusHighlight :
                    return cFlag.ZahlFocusHighlight   ;
                case mibelixFlags.ZahlShowOfflineWin :
                    return cFlag.ZahlShowOfflineWin   ;
                case mibelixFlags.ZahlSkontoInVwz :
                    return cFlag.ZahlSkontoInVwz   ;
                case mibelixFlags.ZahlShowNurEmpf :
                    return cFlag.ZahlShowNurEmpf   ;
                case mibelixFlags.ZahlFavRechts :
                    return cFlag.ZahlFavRechts   ;
                case mibelixFlags.ZahlShowSendCtlWin :
                    return cFlag.ZahlShowSendCtlWin   ;
                case mibelixFlags.ZahlEmpfVwz :
                    return cFlag.ZahlEmpfVwz   ;
                case mibelixFlags.ZahlCheckDoppelt :
                    return cFlag.ZahlCheckDoppelt   ;
                case mibelixFlags.ZahlLastShowAutoSammel :
                    return cFlag.ZahlLastShowAutoSammel   ;
                case mibelixFlags.ExAutoADO :
                    return cFlag.ExAutoADO;
                case mibelixFlags.ExAutoPrgEnd:
                    return cFlag.ExAutoPrgEnd;
                case mibelixFlags.ExMT940Warnung :
                    return cFlag.ExMT940Warnung;
                case mibelixFlags.ImVariant :
                    return cFlag.ImVariant   ;
                case mibelixFlags.ImFormat :
                    return cFlag.ImFormat   ;
                case mibelixFlags.ImKonto :
                    return cFlag.ImKonto   ;
                case mibelixFlags.ImXMLPassThrough :
                    return cFlag.ImXMLPassThrough   ;
                case mibelixFlags.ImXMLDeleteAfterImport :
                    return cFlag.ImXMLDeleteAfterImport   ;
                case mibelixFlags.ImXMLCopyAfterImport :
                    return cFlag.ImXMLCopyAfterImport   ;
                case mibelixFlags.ImXMLOneSammel :
                    return cFlag.ImXMLOneSammel   ;
                case mibelixFlags.ImZahlSammel :
                    return cFlag.ImZahlSammel   ;
                case mibelixFlags.ImZahlEinzel :
                    return cFlag.ImZahlEinzel   ;
                case mibelixFlags.ImZahlSent :
                    return cFlag.ImZahlSent   ;
                case mibelixFlags.ImZahlMultiPay :
                    return cFlag.ImZahlMultiPay   ;
                case mibelixFlags.ImZahlSaveEmpf :
                    return cFlag.ImZahlSaveEmpf   ;
                case mibelixFlags.ImSaveProfile:
                    return cFlag.ImSaveProfile;
                case mibelixFlags.BackupAuto :
                    return cFlag.BackupAuto   ;
                // The flag BackupWarn is a bool in the flag object. It is distinct from the
                // setting BackupWarn, which GetSetting returns as a string from a different
                // object.
                case mibelixFlags.BackupWarn :
                    return cFlag.BackupWarn   ;
                case mibelixFlags.BackupZip :
                    return cFlag.BackupZip   ;
                case mibelixFlags.BackupUnzipDel :
                    return cFlag.BackupUnzipDel   ;
                case mibelixFlags.BackupAutoAsk :
                    return cFlag.BackupAutoAsk   ;
                case mibelixFlags.PlanStartShow :
                    return cFlag.PlanStartShow   ;
                case mibelixFlags.PlanAbrufShow :
                    return cFlag.PlanAbrufShow   ;
                case mibelixFlags.MenuAutoShow :
                    return cFlag.MenuAutoShow   ;
                case mibelixFlags.MenuMinimized:
                    return cFlag.MenuMinimized;
                case mibelixFlags.PayPalDetailsAbruf :
                    return cFlag.PayPalDetailsAbruf   ;
                case mibelixFlags.CamtEinzelposten :
                    return cFlag.CamtEinzelposten   ;
                case mibelixFlags.DafueShowStart:
                    return cFlag.DafueShowStart;
                case mibelixFlags.DataCodeChanged:
                    return cFlag.DataCodeChanged;
                case mibelixFlags.KeinHttpClientWCopyV4:
                    return cFlag.KeinHttpClientWCopyV4;
                case mibelixFlags.Minimalbetrieb:
                    return cFlag.Minimalbetrieb;
                // Four keys map to differently named properties: Online reads AbrufOnline,
                // SEND_NOW_DEFAULT reads SendNowDefault, UMBOFFL_TEXT reads UmbOfflText, and
                // flagSofortUpload reads SofortUpload.
                case mibelixFlags.Online:
                    return cFlag.AbrufOnline;
                case mibelixFlags.SEND_NOW_DEFAULT:
                    return cFlag.SendNowDefault;
                case mibelixFlags.SendManuSperr:
                    return cFlag.SendManuSperr;
                case mibelixFlags.TrxPerPageA4:
                    return cFlag.TrxPerPageA4;
                case mibelixFlags.UMBOFFL_TEXT:
                    return cFlag.UmbOfflText;
                case mibelixFlags.flagSofortUpload:
                    return cFlag.SofortUpload;
                  

                // Unknown keys show a modal message box on each call and return false, the same
                // value as a cleared flag.
                default:
                    MessageBox.Show("Flag " + mibelixFlag.ToString() + " wird nicht gelesen", "Option_MibelixConfig");
                    return false;
            }       
        }

        
        /// <summary>
        /// Writes a boolean option into the in-memory flag objects; nothing here saves them. The
        /// exception is USBShowStart, which goes straight into USB.ini.
        /// </summary>
        public static void SetFlag(mibelixFlags mibelixFlag, bool bValue) {
            // mSerialise is dereferenced before the switch, so SetSerialize must have installed a
            // serializer first, even for USBShowStart, whose case does not use it.
            Flags cFlag = mSerialise.CurUser.Option.Flag;
            Mibelix.Banco.Serialize.AllUsers.Flags aFlag = mSerialise.AllUsers.Flag;

            switch (mibelixFlag) {
                case mibelixFlags.LoginAuto :
                    // LoginAuto is the only flag stored in the AllUsers object, so setting it
                    // changes the value GetFlag reports for every user.
                    aFlag.AutoLogin = bValue;
                    break;
                case mibelixFlags.USBShowStart :
                    // Writes "1" for true and "0" for false, the values GetFlag compares against.
                    // The target file is Root + "USB.ini", so mPath must be set.
                    if (bValue)
                        clsINIFile.WriteIniValue(MibelixConfig.mPath.Root + "USB.ini", "USB", "Show", "1");
                    else
                        clsINIFile.WriteIniValue(MibelixConfig.mPath.Root + "USB.ini", "USB", "Show", "0");

                    break;
                // From here each case copies bValue into the current user's flag property. Apart
                // from the renamed pairs, the property has the same name as the key.
                case mibelixFlags.AnzOptExpert :
                    cFlag.AnzOptExpert = bValue;
                    break;
                case mibelixFlags.AutoClose :
                    cFlag.AutoClose = bValue;
                    break;
                case mibelixFlags.AuszugInDB :
                    cFlag.AuszugInDB = bValue;
                    break;
                case mibelixFlags.AuszgKundenInfos :
                    cFlag.AuszgKundenInfos = bValue;
                    break;
                case mibelixFlags.AuszgAbrufEKP :
                    cFlag.AuszgAbrufEKP = bValue;
                    break;
                case mibelixFlags.AuszgUseSubDir :
                    cFlag.AuszgUseSubDir = bValue;
                    break;

                case mibelixFlags.AuswShowNulls :
                    cFlag.AuswShowNulls= bValue;
                    break;
                case mibelixFlags.AuswVwzDetails :
                    cFlag.AuswVwzDetails = bValue;
                    break;
                case mibelixFlags.AuswBuchDetailNotiz :
                    cFlag.AuswBuchDetailNotiz = bValue;
                    break;
                case mibelixFlags.AuswSitzungSave :
                    cFlag.AuswSitzungSave = bValue;
                    break;

                case mibelixFlags.AutoAbrufShow :
                    cFlag.AutoAbrufShow = bValue;
                    break;
                case mibelixFlags.AutoAbrufFirstShown :
                    cFlag.AutoAbrufFirstShown = bValue;
                    break;
                case mibelixFlags.AutoAbrufAskSend :
                    cFlag.AutoAbrufAskSend = bValue;
                    break;
                case mibelixFlags.BelegSammelDetails :
                    cFlag.BelegSammelDetails = bValue;
                    break;
                case mibelixFlags.BudgetUmsWarnung :
                    cFlag.BudgetUmsWarnung = bValue;
                    break;
                case mibelixFlags.BudgetSummeJahr :
                    cFlag.BudgetSummeJahr = bValue;
                    break;
                case mibelixFlags.CheckCardInserted :
                    cFlag.CheckCardInserted = bValue;
                    break;
                case mibelixFlags.DruckBeleg :
                    cFlag.DruckBeleg = bValue;
                    break;
                case mibelixFlags.DruckSdoUmsDetails :
                    cFlag.DruckSdoUmsDetails = bValue;
                    break;
                case mibelixFlags.DruckBetrFarbig :
                    cFlag.DruckBetrFarbig = bValue;
                    break; 
                case mibelixFlags.DruckUmsKatFull :
                    cFlag.DruckUmsKatFull = bValue;
                    break;
                case mibelixFlags.DruckUmsKategorie :
                    cFlag.DruckUmsKategorie = bValue;
                    break;
                case mibelixFlags.DruckBelegLast :
                    cFlag.DruckBelegLast = bValue;
                    break;
                // DruckKontoinhaber writes DruckUmsKontoinhaber, matching the property GetFlag
                // reads for this key.
                case mibelixFlags.DruckKontoinhaber :
                    cFlag.DruckUmsKontoinhaber = bValue;
                    break;
                case mibelixFlags.DruckDatumUhrzeit :
                    cFlag.DruckDatumUhrzeit = bValue;
                    break;
                case mibelixFlags.OffAuftrFragen :
                    cFlag.OffAuftrFragen = bValue;
                    break;
                
                case mibelixFlags.OnlUseSoftPad :
                    cFlag.OnlUseSoftPad = bValue;
                    break;
                case mibelixFlags.OnlWarnCapsLock :
                    cFlag.OnlWarnCapsLock = bValue;
                    break;
                case mibelixFlags.ParserLog :
                    cFlag.ParserLog = bValue;
                    break;
                case mibelixFlags.OnlPinPadShift :
                    cFlag.OnlPinPadShift = bValue;
                    break;
                case mibelixFlags.OnlPinPadNumbers :
                    cFlag.OnlPinPadNumbers = bValue;
                    break;
                case mibelixFlags.OnlAbrufSofortSnd :
                    cFlag.OnlAbrufSofortSnd = bValue;
                    break;
                case mibelixFlags.OnlShowConnWin :
                    cFlag.OnlShowConnWin = bValue;
                    break;
                case mibelixFlags.OnlNetLog :
                    cFlag.OnlNetLog = bValue;
                    break;
                case mibelixFlags.OnlAbrufAlleKonten :
                    cFlag.OnlAbrufAlleKonten = bValue;
                    break;
                case mibelixFlags.OnlShowMultiMedien :
                    cFlag.OnlShowMultiMedien = bValue;
                    break;
                case mibelixFlags.OnlAbrufMaxTage :
                    cFlag.OnlAbrufMaxTage  = bValue;
                    break;
                case mibelixFlags.RechCheckFaellig :
                    cFlag.RechCheckFaellig = bValue;
                    break;
                case mibelixFlags.ReminderInTray:
                    cFlag.ReminderInTray = bValue;
                    break;
                case mibelixFlags.SendIfOnline  :
                    cFlag.SendIfOnline  = bValue;
                    break;
                case mibelixFlags.ShowAuftragNeu :
                    cFlag.ShowAuftragNeu = bValue;
                    break;
                case mibelixFlags.SaldoAbrufDatum :
                    cFlag.SaldoAbrufDatum = bValue;
                    break;
                case mibelixFlags.ShowMsgKorrekturbuchung :
                    cFlag.ShowMsgKorrekturbuchung = bValue;
                    break;
                case mibelixFlags.ShowInsertMedium :
                    cFlag.ShowInsertMedium = bValue;
                    break;
                case mibelixFlags.SaldoCheck :
                    cFlag.SaldoCheck = bValue;
                    break;
                case mibelixFlags.ShowTan :
                    cFlag.ShowTan = bValue;
                    break;
                case mibelixFlags.SendAutoSdo :
                    cFlag.SendAutoSdo = bValue;
                    break;
                case mibelixFlags.SendAutoUms :
                    cFlag.SendAutoUms = bValue;
                    break;
                case mibelixFlags.SendAskReq :
                    cFlag.SendAskReq = bValue;
                    break;
                case mibelixFlags.ShowKIM :
                    cFlag.ShowKIM = bValue;
                    break;
                case mibelixFlags.SammelAssistent :
                    cFlag.SammelAssistent = bValue;
                    break;
                case mibelixFlags.SammelEinzelbuchung:
                    cFlag.SammelEinzelbuchung = bValue;
                    break;
                case mibelixFlags.SammelWiederkFaellig:
                    cFlag.SammelWiederkFaellig = bValue;
                    break;
                case mibelixFlags.SammelCheckDoppel:
                    cFlag.SammelCheckDoppel = bValue;
                    break;

                case mibelixFlags.UmsNeuShow  :
                    cFlag.UmsNeuShow = bValue;
                    break;
                case mibelixFlags.UmsNeuRead  :
                    cFlag.UmsNeuRead  = bValue;
                    break;
                case mibelixFlags.UmsNeuIfExist  :
                    cFlag.UmsNeuIfExist = bValue;
                    break;
                case mibelixFlags.UmsShowOffen  :
                    cFlag.UmsShowOffen = bValue;
                     break;
                case mibelixFlags.UmsMehrzeilig   :
                    cFlag.UmsMehrzeilig = bValue;
                     break;
                case mibelixFlags.UmsAutoResize  :
                    cFlag.UmsAutoResize = bValue;
                     break;
                case mibelixFlags.UmsReadManual  :
                    cFlag.UmsReadManual = bValue;
                     break;
                 case mibelixFlags.UmsShowMT942  :
                    cFlag.UmsShowMT942 = bValue;
                     break;
                 case mibelixFlags.UmsCheckLas  :
                    cFlag.UmsCheckLas = bValue;
                    break;
                case mibelixFlags.UmsZahlVWZHinzu:
                    cFlag.UmsZahlVWZHinzu = bValue;
                    break;
                case mibelixFlags.UmsZahlBetragAb:
                    cFlag.UmsZahlBetragAb = bValue;
                    break;
                case mibelixFlags.UmsDruckSaldo:
                    cFlag.UmsDruckSaldo = bValue;
                    break;
                case mibelixFlags.UmsBelegRelativ:
                    cFlag.UmsBelegRelativ = bValue;
                    break;
                case mibelixFlags.UmsPayPalShowAll:
                    cFlag.UmsPayPalShowAll = bValue;
                    break;
                case mibelixFlags.UmsRegelAssAuto :
                    cFlag.UmsRegelAssAuto = bValue;
                    break;
                case mibelixFlags.UmsVorKalenderMonat  :
                    cFlag.UmsVorKalenderMonat = bValue;
                    break;
                case mibelixFlags.UmsRegelAnwenden  :
                    cFlag.UmsRegelAnwenden = bValue;
                    break;
                case mibelixFlags.UmsDruckAbsteigend  :
                    cFlag.UmsDruckAbsteigend = bValue;
                    break;
                case mibelixFlags.UmsDruckEndToEndId  :
                    cFlag.UmsDruckEndToEndId = bValue;
                    break;

                case mibelixFlags.UsePinPad :
                    cFlag.UsePinPad = bValue;
                    break;
                case mibelixFlags.EbicsMT940Save :
                    cFlag.EbicsMT940Save = bValue;
                    break;
                case mibelixFlags.EbicsMT940Replace :
                    cFlag.EbicsMT940Replace = bValue;
                    break;
                case mibelixFlags.EbicsTrace :
                    cFlag.EbicsTrace = bValue;
                    break;
                case mibelixFlags.EbicsVmk :
                    cFlag.EbicsVmk = bValue;
                    break;
                case mibelixFlags.SSCExtendedLog :
                    cFlag.SSCExtendedLog = bValue;
                    break;
                case mibelixFlags.SSCShowBrowser :
                    cFlag.SSCShowBrowser = bValue;
                    break;
                case mibelixFlags.SSCSingleStep :
                    cFlag.SSCSingleStep = bValue;
                    break;
                case mibelixFlags.ZahlAutoComplete :
                    cFlag.ZahlAutoComplete = bValue;
                    break;
                case mibelixFlags.ZahlSaveEmpf :
                    cFlag.ZahlSaveEmpf  = bValue;
                    break;
                case mibelixFlags.ZahlEmpfBetrag :
                    cFlag.ZahlEmpfBetrag  = bValue;
                    break;
                case mibelixFlags.ZahlShowCtrlWin :
                    cFlag.ZahlShowCtrlWin  = bValue;
                    break;
                case mibelixFlags.ZahlUseDefaultKonto :
                    cFlag.ZahlUseDefaultKonto  = bValue;
                    break;
                case mibelixFlags.ZahlNeuStop :
                    cFlag.ZahlNeuStop  = bValue;
                    break;
                case mibelixFlags.ZahlAutoEPay :
                    cFlag.ZahlAutoEPay  = bValue;
                    break;
                case mibelixFlags.ZahlSaveAllEmpfZahl :
                    cFlag.ZahlSaveAllEmpfZahl  = bValue;
                    break;
                case mibelixFlags.ZahlShowOfflineWin :
                    cFlag.ZahlShowOfflineWin  = bValue;
                    break;
                case mibelixFlags.ZahlSkontoInVwz :
                    cFlag.ZahlSkontoInVwz  = bValue;
                    break;
                case mibelixFlags.ZahlShowNurEmpf :
                    cFlag.ZahlShowNurEmpf  = bValue;
                    break;
                case mibelixFlags.ZahlFavRechts :
                    cFlag.ZahlFavRechts  = bValue;
                    break;
                case mibelixFlags.ZahlShowSendCtlWin :
                    cFlag.ZahlShowSendCtlWin  = bValue;
                    break;
                case mibelixFlags.ZahlEmpfVwz :
                    cFlag.ZahlEmpfVwz  = bValue;
                    break;
                case mibelixFlags.ZahlCheckDoppelt :
                    cFlag.ZahlCheckDoppelt  = bValue;
                    break;
                case mibelixFlags.ZahlLastShowAutoSammel :
                    cFlag.ZahlLastShowAutoSammel  = bValue;
                    break;
                 case mibelixFlags.ExAutoADO :
                    cFlag.ExAutoADO = bValue;
                    break;
                case mibelixFlags.ExAutoPrgEnd:
                    cFlag.ExAutoPrgEnd = bValue;
                    break;
                case mibelixFlags.ExMT940Warnung :
                    cFlag.ExMT940Warnung = bValue;
                    break;
                  
                  
                case mibelixFlags.ImVariant :
                    cFlag.ImVariant = bValue;
                    break;
                case mibelixFlags.ImFormat :
                    cFlag.ImFormat = bValue;
                    break;
                case mibelixFlags.ImKonto :
                    cFlag.ImKonto = bValue;
                    break;
                case mibelixFlags.ImXMLPassThrough :
                    cFlag.ImXMLPassThrough = bValue;
                    break;
                case mibelixFlags.ImXMLDeleteAfterImport :
                    cFlag.ImXMLDeleteAfterImport = bValue;
                    break;
                case mibelixFlags.ImXMLCopyAfterImport :
                    cFlag.ImXMLCopyAfterImport = bValue;
                    break;
                case mibelixFlags.ImXMLOneSammel :
                    cFlag.ImXMLOneSammel = bValue;
                    break;
                case mibelixFlags.ImZahlSammel :
                    cFlag.ImZahlSammel = bValue;
                    break;
                case mibelixFlags.ImZahlEinzel :
                    cFlag.ImZahlEinzel = bValue;
                    break;
                case mibelixFlags.ImZahlSent :
                    cFlag.ImZahlSent = bValue;
                    break;
                case mibelixFlags.ImZahlMultiPay :
                    cFlag.ImZahlMultiPay = bValue;
                    break;
                case mibelixFlags.ImZahlSaveEmpf :
                    cFlag.ImZahlSaveEmpf = bValue;
                    break;
                case mibelixFlags.ImSaveProfile:
                    cFlag.ImSaveProfile = bValue;
                    break;
                case mibelixFlags.BackupAuto :
                    cFlag.BackupAuto = bValue;
                    break;
                case mibelixFlags.BackupWarn :
                    cFlag.BackupWarn = bValue;
                    break;
                case mibelixFlags.BackupZip :
                    cFlag.BackupZip  = bValue;
                    break;
                case mibelixFlags.BackupUnzipDel :
                    cFlag.BackupUnzipDel  = bValue;
                    break;
                case mibelixFlags.BackupAutoAsk :
                    cFlag.BackupAutoAsk  = bValue;
                    break;
                case mibelixFlags.PlanStartShow :
                    cFlag.PlanStartShow  = bValue;
                    break;
                case mibelixFlags.PlanAbrufShow :
                    cFlag.PlanAbrufShow  = bValue;
                    break;
                case mibelixFlags.MenuAutoShow :
                    cFlag.MenuAutoShow  = bValue;
                    break;
                case mibelixFlags.MenuMinimized:
                    cFlag.MenuMinimized = bValue;
                    break;

                case mibelixFlags.PayPalDetailsAbruf :
                    cFlag.PayPalDetailsAbruf = bValue;
                    break;
                case mibelixFlags.CamtEinzelposten :
                    cFlag.CamtEinzelposten = bValue;
                    break;
                case mibelixFlags.DafueShowStart:
                    cFlag.DafueShowStart = bValue;
                    break;
                case mibelixFlags.DataCodeChanged:
                    cFlag.DataCodeChanged = bValue;
                    break;
                case mibelixFlags.KeinHttpClientWCopyV4:
                    cFlag.KeinHttpClientWCopyV4 = bValue;
                    break;
                case mibelixFlags.Minimalbetrieb:
                    cFlag.Minimalbetrieb = bValue;
                    break;
                // Online, SEND_NOW_DEFAULT, UMBOFFL_TEXT and flagSofortUpload write the renamed
                // properties that GetFlag reads. Renaming either side must be done in both
                // methods.
                case mibelixFlags.Online:
                    cFlag.AbrufOnline = bValue;
                    break;
                case mibelixFlags.SEND_NOW_DEFAULT:
                    cFlag.SendNowDefault = bValue;
                    break;
                case mibelixFlags.SendManuSperr:
                    cFlag.SendManuSperr = bValue;
                    break;
                case mibelixFlags.TrxPerPageA4:
                    cFlag.TrxPerPageA4 = bValue;
                    break;
                case mibelixFlags.UMBOFFL_TEXT:
                    cFlag.UmbOfflText = bValue;
                    break;
                case mibelixFlags.flagSofortUpload:
                    cFlag.SofortUpload = bValue;
                    break;
                // A key without a case shows a message box and leaves both flag objects unchanged.
                default:
                    MessageBox.Show("Flag " + mibelixFlag.ToString() + " wird nicht gesetzt", "Option_MibelixConfig");
                    break;
            }


        }
        

        #region ---------- private ---------------

        /// <summary>
        /// Example: a BetaVer entry of "10.3" gives "10.3 Beta". An empty or blank BetaVer gives
        /// the Version entry as stored, for example "10.2". If both entries are blank, the result
        /// is whatever ReadRealVersion returns.
        /// </summary>
        private static string ReadVersion() {
            string sVer = MibelixConfig.ReadBetaVersion();
            // ReadBetaVersion returns "" when no beta entry exists, and that empty string is what
            // sends this test to the release entry.
            if (string.IsNullOrWhiteSpace(sVer)) sVer = MibelixConfig.ReadRealVersion();

            return sVer;

        }

        /// <summary>
        /// Reads BetaVer from section Version of FixData + "Version.ini". It appends " Beta" only
        /// when the entry holds non-blank text, so a blank entry never yields a bare " Beta".
        /// </summary>
        private static string ReadBetaVersion() {
            string fIni = mPath.FixData + "Version.ini";

            string sVer = clsINIFile.ReadIniValue(fIni, "Version", "BetaVer");

            if (!string.IsNullOrWhiteSpace(sVer)) {
                return sVer + " Beta";
            } else return "";

        }

        /// <summary>
        /// Returns the Version entry unchanged and without a suffix, even when a beta entry exists;
        /// ReadVersion, by contrast, prefers the beta entry.
        /// </summary>
        private static string ReadRealVersion() {
            string fIni = mPath.FixData + "Version.ini";

            string sVer = clsINIFile.ReadIniValue(fIni, "Version", "Version");

            return sVer;

        }

        /// <summary>
        /// UpdateDate comes from the same file and section as the version entries and is returned
        /// as raw text.
        /// </summary>
        private static string ReadUpdateDate() {
            string fIni = mPath.FixData + "Version.ini";

            string sVer = clsINIFile.ReadIniValue(fIni, "Version", "UpdateDate");
            return sVer;
        }

        /// <summary>
        /// Maps each image key to a fixed file under the skin's Images subfolder; ImgStart uses a
        /// .png file, the other two .jpg files. The default returns "", but GetSetting calls this
        /// only for the three handled keys.
        /// </summary>
        private static string GetImageFile(mibelixSettings set) {
            switch (set) {
                case mibelixSettings.ImgAssBackg :
                    return MibelixConfig.mPath.Skin + "Images\\Img_Ass_Back.jpg";
                case mibelixSettings.ImgInfo :
                    return MibelixConfig.mPath.Skin + "Images\\info.jpg";
                case mibelixSettings.ImgStart :
                    return MibelixConfig.mPath.Skin + "Images\\start.png";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Resolves the user-data folder. It takes the stored machine-wide PathUserData, uses
        /// CurUser + "Daten\\" when that is blank, ensures a trailing backslash, and creates the
        /// folder if missing. Example: a stored "" with CurUser "C:\U\" gives "C:\U\Daten\", and a
        /// stored "E:\X" gives "E:\X\".
        /// </summary>
        private static string GetPathUserData() {
            // This reads mSerialise directly. GetSetting has already returned "" when no
            // serializer is set, because PathUserData is the upper bound of its guarded range.
            string sPath = MibelixConfig.mSerialise.AllUsers.Setting.PathUserData;
            // The default folder is built by appending directly to CurUser, so it only lands
            // inside that folder if CurUser ends in a backslash.
            string sStand = MibelixConfig.mPath.CurUser + "Daten\\";

            // A whitespace-only stored value counts as blank and is replaced by the default folder
            // as well.
            if (string.IsNullOrWhiteSpace(sPath)) sPath = sStand;

            // Only a backslash counts as a trailing separator, so callers can append file names
            // directly to the result.
            if (!sPath.EndsWith("\\")) sPath = sPath + "\\";

            // Directory.CreateDirectory also creates any missing parent folders in one call.
            if (!Directory.Exists(sPath)) {
                try {
                    Directory.CreateDirectory(sPath);
                } catch (Exception) {
                     // On failure, a custom path falls back to the default folder, which is then
                     // created too. If the default folder itself was the one that failed, it is
                     // returned unchanged without a second attempt.
                     if (sPath != sStand) {
                         sPath = sStand;
                         try {
                             // Errors from this second attempt are swallowed, so the returned path
                             // may not exist, and callers must handle that.
                             Directory.CreateDirectory(sPath);
                         } catch { }

                     }
                }
            } 


            // The result always ends in a backslash, whether or not the folder could be created.
            return sPath;

        }


 

        #endregion

    }
}
