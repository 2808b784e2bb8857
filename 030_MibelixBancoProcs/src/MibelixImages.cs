/*
 * Loads the PNG files of four fixed subfolders of a skin folder into four separate lists and looks
 * images up by name in them. Fill must run before any lookup, because until then every list is
 * empty and each ByName call returns a new item without an image. Each group is loaded on its own,
 * so a missing subfolder empties only that group. Lookups and the ComboBox selection in
 * ShowKontoIcons both compare names ignoring case, and only the Konten group is exposed as a list.
 */
namespace Mibelix.Banco.Procs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Ein Bild mit seinem Namen (Dateiname ohne Endung); ToString gibt den Namen, der auch als
    /// Konten.Icon gespeichert wird.
    /// </summary>
    public class ImageItem
    {
        public ImageItem(string name, BitmapImage image)
        {
            this.Name = name;
            this.Image = image;
        }

        /// <summary>
        /// Settable, and ToString reads it on every call, so a changed Name also changes what a
        /// ComboBox shows for this item.
        /// </summary>
        public string Name { get; set; }
        public BitmapImage Image { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }

    /// <summary>
    /// Die Bilder des Skin-Ordners (Einstellung DatSkin): je Gruppe ein Unterordner Toolbar,
    /// Icons, Konten (Bank-Logos, Namen wie aus MibelixKonten.BankIconByBLZ) und Grid mit
    /// PNG-Dateien. Ein unbekannter Name gibt ein Element ohne Bild (Image null).
    /// </summary>
    public class MibelixImages
    {
        private List<ImageItem> mToolbar = new List<ImageItem>();
        private List<ImageItem> mIcons = new List<ImageItem>();
        private List<ImageItem> mKonten = new List<ImageItem>();
        private List<ImageItem> mGrid = new List<ImageItem>();

        public List<ImageItem> Konten
        {
            get
            {
                return this.mKonten;
            }
        }

        public void Fill(string SkinPfad)
        {
            this.FillGruppe(this.mToolbar, SkinPfad, "Toolbar");
            this.FillGruppe(this.mIcons, SkinPfad, "Icons");
            this.FillGruppe(this.mKonten, SkinPfad, "Konten");
            this.FillGruppe(this.mGrid, SkinPfad, "Grid");
        }
        private void FillGruppe(List<ImageItem> liste, string SkinPfad, string Gruppe)
        {
            // Clearing first means a repeated Fill with an empty path or a missing folder empties
            // the group instead of keeping the images from the previous skin.
            liste.Clear();
            if (string.IsNullOrEmpty(SkinPfad)) return;
            string pfad = Path.Combine(SkinPfad, Gruppe);
            if (!Directory.Exists(pfad)) return;
            List<string> dateien = new List<string>(Directory.GetFiles(pfad, "*.png"));
            // Sorting fixes the order regardless of the file system, so the ComboBox lists logos
            // alphabetically, for example "b.png" after "A.png".
            dateien.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (string datei in dateien)
            {
                BitmapImage bild = new BitmapImage();
                bild.BeginInit();
                // With OnLoad the whole image is read into memory during EndInit, so the bitmap
                // does not depend on the file afterwards.
                bild.CacheOption = BitmapCacheOption.OnLoad;
                // new Uri rejects a relative path, so a relative SkinPfad would throw here without
                // GetFullPath.
                bild.UriSource = new Uri(Path.GetFullPath(datei));
                bild.EndInit();
                // A frozen bitmap cannot be changed and can be used from threads other than the
                // one that loaded it.
                bild.Freeze();
                liste.Add(new ImageItem(Path.GetFileNameWithoutExtension(datei), bild));
            }
        }

        #region Suche nach Namen
        public ImageItem ToolbarByName(string Name)
        {
            return ByName(this.mToolbar, Name);
        }
        public ImageItem IconByName(string Name)
        {
            return ByName(this.mIcons, Name);
        }
        public ImageItem KontoIconByName(string Name)
        {
            return ByName(this.mKonten, Name);
        }
        public ImageItem GridIconByName(string Name)
        {
            return ByName(this.mGrid, Name);
        }
        private static ImageItem ByName(List<ImageItem> liste, string Name)
        {
            foreach (ImageItem item in liste)
            {
                if (string.Equals(item.Name, Name, StringComparison.OrdinalIgnoreCase)) return item;
            }
            // This item is not added to the list, so each miss returns a fresh object, but its
            // Name still carries the requested name.
            return new ImageItem(Name, null);
        }
        #endregion

        /// <summary>
        /// Füllt die Auswahl mit allen Bank-Logos und wählt Icon aus (keins, wenn nicht vorhanden).
        /// </summary>
        public void ShowKontoIcons(ComboBox cbo, string Icon)
        {
            cbo.Items.Clear();
            foreach (ImageItem item in this.mKonten)
            {
                cbo.Items.Add(item);
                // Uses the same case-insensitive comparison as ByName, so a stored Icon "logo"
                // selects the file "Logo.png".
                if (string.Equals(item.Name, Icon, StringComparison.OrdinalIgnoreCase)) cbo.SelectedItem = item;
            }
        }
    }
}
