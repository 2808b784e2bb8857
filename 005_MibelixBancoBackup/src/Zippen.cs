/*
 * Packs and unpacks backups with System.IO.Compression. Zip2, Zip, AddFileToZip and Unzip use
 * ZipFile. CompressFile, CompressDirectory and Extract open a FileStream themselves and share
 * AddEntry and ExtractAll. Every method except Zip2 catches exceptions and returns false; Zip2
 * lets them reach the caller. Entries are stored under the file name or a relative path with '/'
 * separators.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Mibelix.Banco.Backup
{
    /// <summary>
    /// Packen und Entpacken der Sicherungen (ZIP). Zu jedem Weg gibt es einen zweiten als Rückfall:
    /// Zip2/Zip/Unzip über ZipFile, CompressFile/CompressDirectory/Extract über ZipArchive-Streams.
    /// </summary>
    public static class Zippen
    {
        /// <summary>
        /// ZIP mit einer Datei neu anlegen
        /// </summary>
        public static bool Zip2(string sZipFile, string sFile)
        {
            // ZipFile.Open in Create mode throws when the file already exists, so any earlier
            // archive is removed first.
            if (File.Exists(sZipFile)) File.Delete(sZipFile);
            using (ZipArchive zip = ZipFile.Open(sZipFile, ZipArchiveMode.Create))
            {
                zip.CreateEntryFromFile(sFile, Path.GetFileName(sFile), CompressionLevel.Optimal);
            }
            // Overwritten on every call, so it only ever describes the last Zip2.
            Global.gsInfo = "Zip2: " + sFile + " -> " + sZipFile;
            // Success means the archive exists afterwards.
            return File.Exists(sZipFile);
        }

        /// <summary>
        /// Datei einem (ggf. neuen) ZIP hinzufügen; ein gleichnamiger Eintrag wird ersetzt
        /// </summary>
        public static bool AddFileToZip(string sZipFile, string sFile)
        {
            try
            {
                // An existing archive is opened for update; otherwise a new one is created.
                using (ZipArchive zip = ZipFile.Open(sZipFile, File.Exists(sZipFile) ? ZipArchiveMode.Update : ZipArchiveMode.Create))
                {
                    // Entries are keyed by file name alone. Two files with the same name from
                    // different folders therefore replace each other.
                    ZipArchiveEntry alt = zip.Mode == ZipArchiveMode.Update ? zip.GetEntry(Path.GetFileName(sFile)) : null;
                    if (alt != null) alt.Delete();
                    zip.CreateEntryFromFile(sFile, Path.GetFileName(sFile), CompressionLevel.Optimal);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool CompressFile(string sZipFile, string sFile)
        {
            try
            {
                // FileMode.Create truncates an existing file, so no delete is needed here.
                using (FileStream fs = new FileStream(sZipFile, FileMode.Create))
                using (ZipArchive zip = new ZipArchive(fs, ZipArchiveMode.Create))
                {
                    AddEntry(zip, sFile, Path.GetFileName(sFile));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Verzeichnis packen (bRekursiv: mit Unterverzeichnissen)
        /// </summary>
        public static bool Zip(string sZipFile, string sDir, bool bRekursiv)
        {
            try
            {
                // CreateFromDirectory also throws when the target exists. Its last argument,
                // false, stores paths without the directory's own name.
                if (File.Exists(sZipFile)) File.Delete(sZipFile);
                if (bRekursiv)
                {
                    ZipFile.CreateFromDirectory(sDir, sZipFile, CompressionLevel.Optimal, false);
                }
                else
                {
                    using (ZipArchive zip = ZipFile.Open(sZipFile, ZipArchiveMode.Create))
                    {
                        // Only the top-level files are packed; subdirectories are skipped.
                        foreach (string f in Directory.GetFiles(sDir))
                            zip.CreateEntryFromFile(f, Path.GetFileName(f), CompressionLevel.Optimal);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool CompressDirectory(string sZipFile, string sDir)
        {
            try
            {
                // The root gets exactly one trailing separator so that Substring gives a relative
                // path. Example: root C:\Daten\ and file C:\Daten\Sub\a.db give the entry
                // "Sub/a.db". Empty directories are not stored, because only files are listed.
                string root = Path.GetFullPath(sDir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                using (FileStream fs = new FileStream(sZipFile, FileMode.Create))
                using (ZipArchive zip = new ZipArchive(fs, ZipArchiveMode.Create))
                {
                    foreach (string f in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                        AddEntry(zip, f, f.Substring(root.Length).Replace('\\', '/'));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// ZIP in ein Verzeichnis entpacken; vorhandene Dateien werden überschrieben
        /// </summary>
        public static bool Unzip(string sZipFile, string sDir)
        {
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(sZipFile))
                {
                    ExtractAll(zip, sDir);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool Extract(string sZipFile, string sDir)
        {
            try
            {
                using (FileStream fs = new FileStream(sZipFile, FileMode.Open, FileAccess.Read))
                using (ZipArchive zip = new ZipArchive(fs, ZipArchiveMode.Read))
                {
                    ExtractAll(zip, sDir);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void AddEntry(ZipArchive zip, string sFile, string sName)
        {
            // The entry takes the file's last write time, not the time of packing.
            ZipArchiveEntry entry = zip.CreateEntry(sName, CompressionLevel.Optimal);
            entry.LastWriteTime = File.GetLastWriteTime(sFile);
            using (Stream ziel = entry.Open())
            using (FileStream quelle = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                quelle.CopyTo(ziel);
            }
        }

        private static void ExtractAll(ZipArchive zip, string sDir)
        {
            // Each entry name is resolved against the target. Entries resolving outside it, such
            // as "../x", are skipped.
            string root = Path.GetFullPath(sDir);
            foreach (ZipArchiveEntry entry in zip.Entries)
            {
                string ziel = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('/', Path.DirectorySeparatorChar)));
                if (!ziel.StartsWith(root, StringComparison.OrdinalIgnoreCase)) continue;   // kein Pfad außerhalb
                // An entry with an empty Name is a directory entry, whose FullName ends in '/'.
                // Only the directory is created.
                if (string.IsNullOrEmpty(entry.Name))
                {
                    Directory.CreateDirectory(ziel);
                    continue;
                }
                // Parent folders are created first. The argument true overwrites existing files.
                Directory.CreateDirectory(Path.GetDirectoryName(ziel));
                entry.ExtractToFile(ziel, true);
            }
        }
    }
}
