/*
 * Embeds a generated factur-x.xml invoice into an existing PDF, in place. doWork copies the source
 * into a cleared work folder beside the executable and extracts its text with pdftotext. It then
 * parses that text into a TextData for the chosen program and fills the XML template from it and
 * from the MIBELIXData seller fields. Finally it rewrites the copy with the XML attached and moves
 * it over the source file. _program and _workFilename are set early in doWork and read by later
 * steps, so the private steps depend on that order.
 */
using Mibelix.Zugferd.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace Mibelix.Zugferd.Classes
{
    public class PdfConvertHandler
    {
        /// <summary>
        /// _sourceFilename is overwritten by the finished PDF at the end of createNewPdf.
        /// _workFilename is set by doCopyToWorkingDir and must be set before createNewPdf runs.
        /// </summary>
        private string _sourceFilename = null;
        private string _workFilename = null;

        private MyEnums.eProgram _program = MyEnums.eProgram.eNone;

        private System.Windows.Forms.Form _parent = null;

        /// <summary>
        /// pdftotext.exe is started by bare name without a directory. The text and XML names are
        /// file names inside the work folder.
        /// </summary>
        private const string PDF_TO_TEXT_EXE = "pdftotext.exe";
        private const string TEXT_FILE_NAME = "text.txt";
        private const string XML_FILE_NAME = "factur-x.xml";

        private const string WORKING_PDF_NAME = "work.pdf";
  


        /// <summary>
        /// One embedded file found by GetAttachments. Dictionary holds the whole EmbeddedFiles
        /// Names array, which is the same object for every entry.
        /// </summary>
        private class FileContent
        {
            public string Name { set; get; }
            public byte[] Content { set; get; }
            public iTextSharp.text.pdf.PdfArray Dictionary { set; get; }

            public FileContent() { }
        }

        /// <summary>
        /// The name the XML is embedded under. It is also the name the first existing attachment is
        /// compared with before re-embedding.
        /// </summary>
        private const string ZUGFERD_NAME = "factur-x.xml";

        private PdfConvertHandler() { }

        public PdfConvertHandler(string filename) : this()
        {
            _sourceFilename = filename;
        }

        /// <summary>
        /// Order matters here: doGetPdfData sets _workFilename for createNewPdf, and _program must
        /// be set before parsing and filling. With eNone no parser runs, the date stays empty, and
        /// getRechnungsdatumForXml throws. Only eGdi shows the closing message.
        /// </summary>
        public void doWork(MyEnums.eProgram program, System.Windows.Forms.Form parent= null)
        {


            _program = program;
            _parent= parent;
            TextData data = doGetPdfData();

            string filenameXml = doWriteXml(data);

            createNewPdf(filenameXml);
            if (_program == MyEnums.eProgram.eGdi)
            {
                showEndMessage(data);

            }

        }

        private TextData doGetPdfData()
        {
            // pdftotext and iTextSharp work only on work.pdf, so the source stays untouched until
            // the final move.
            _workFilename = doCopyToWorkingDir();

            string filenameText = extractText(_workFilename);

            return readTextFromFile(filenameText);
        }

        /// <summary>
        /// Every pass writes to work.pdf.tmp and then moves that file over work.pdf, rather than
        /// writing into the file its reader was opened on. If the first attachment found is already
        /// named factur-x.xml, a first pass removes it, so the new XML doesn't sit beside the old
        /// one.
        /// </summary>
        private void createNewPdf(string xmlFilename)
        {
            string newPdfFilename = _workFilename + ".tmp";

            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(_workFilename);

            var attachments = GetAttachments(reader);


            System.IO.FileStream fs = null;
            iTextSharp.text.pdf.PdfStamper stamper = null;
            iTextSharp.text.pdf.PdfWriter writer = null;
            iTextSharp.text.pdf.PdfFileSpecification fileSpec = null;

            // names is non-null here, because a non-empty attachment list means the catalog had a
            // Names dictionary. Removing Embeddedfiles drops every embedded file, not just the
            // XML. The change is written out when temp_stamper closes.
            if (attachments.Count > 0 && attachments[0].Name.Equals(ZUGFERD_NAME))
            {

                System.IO.FileStream fs_temp = new FileStream(newPdfFilename, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                iTextSharp.text.pdf.PdfStamper temp_stamper = new iTextSharp.text.pdf.PdfStamper(reader, fs_temp);


                iTextSharp.text.pdf.PdfDictionary catalog = reader.Catalog;
                iTextSharp.text.pdf.PdfDictionary names = catalog.GetAsDict(iTextSharp.text.pdf.PdfName.Names);
                names.Remove(iTextSharp.text.pdf.PdfName.Embeddedfiles);

                temp_stamper.Close();
                fs_temp.Close(); // iTextSharp.LGPLv2.Core: PdfStamper.Close schließt den Ausgabestream nicht
                // The reader is closed so work.pdf can be replaced. It is then reopened on the
                // cleaned file for the second pass.
                reader.Close();
                System.IO.File.Delete(_workFilename);
                System.IO.File.Move(newPdfFilename, _workFilename);
              
                reader = new iTextSharp.text.pdf.PdfReader(_workFilename);

            }
            fs = new FileStream(newPdfFilename, FileMode.Create);
            stamper = new iTextSharp.text.pdf.PdfStamper(reader, fs);
            writer = stamper.Writer;
            // With no byte array given, FileEmbedded reads the bytes from xmlFilename and stores
            // them under the name factur-x.xml.
            fileSpec = iTextSharp.text.pdf.PdfFileSpecification.FileEmbedded(writer, xmlFilename, ZUGFERD_NAME, null);
            stamper.AddFileAttachment("Factur-X XML file", fileSpec);


            stamper.Close();
            fs.Close();
            // The stamped file replaces work.pdf, which then replaces the caller's source path.
            System.IO.File.Delete(_workFilename);
            System.IO.File.Move(newPdfFilename, _workFilename);
            System.IO.File.Delete(_sourceFilename);
            System.IO.File.Move(_workFilename, _sourceFilename);

        }
        /// <summary>
        /// Walks the catalog's Names/EmbeddedFiles name tree. Returns an empty list when either
        /// entry is missing.
        /// </summary>
        private List<FileContent> GetAttachments(iTextSharp.text.pdf.PdfReader reader)
        {
            iTextSharp.text.pdf.PdfDictionary catalog = null;
            iTextSharp.text.pdf.PdfDictionary names = null;
            iTextSharp.text.pdf.PdfDictionary embeddedFiles = null;
            iTextSharp.text.pdf.PdfDictionary fileArrayElement = null;
            iTextSharp.text.pdf.PdfDictionary efDictionary = null;
            iTextSharp.text.pdf.PrStream fileStream = null;
            FileContent fileContentAux = null;
            List<FileContent> fileContent = null;

            catalog = reader.Catalog;

            fileContent = new List<FileContent>();

            names = (iTextSharp.text.pdf.PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(catalog.Get(iTextSharp.text.pdf.PdfName.Names));

            if (names != null)
            {
                embeddedFiles = (iTextSharp.text.pdf.PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(names.Get(iTextSharp.text.pdf.PdfName.Embeddedfiles));

                if (embeddedFiles != null)
                {
                    iTextSharp.text.pdf.PdfArray fileArray = embeddedFiles.GetAsArray(iTextSharp.text.pdf.PdfName.Names);
                    // The Names array alternates name strings and file specifications, and the
                    // extra increment means only odd indices are read. For [n0, spec0, n1, spec1],
                    // i becomes 1, then 3, then the loop ends at 4.
                    for (int i = 0; i < fileArray.Size; i++)
                    {
                        i++;
                        fileArrayElement = fileArray.GetAsDict(i);
                        efDictionary = fileArrayElement.GetAsDict(iTextSharp.text.pdf.PdfName.EF);

                        // One entry is added per EF key, such as F or UF. The name is the file
                        // specification's string under that same key, so a file stored under two
                        // keys is listed twice.
                        foreach (iTextSharp.text.pdf.PdfName key in efDictionary.Keys)
                        {
                            fileStream = (iTextSharp.text.pdf.PrStream)iTextSharp.text.pdf.PdfReader.GetPdfObject(efDictionary.GetAsIndirectObject(key));

                            fileContentAux = new FileContent();
                            fileContentAux.Name = fileArrayElement.GetAsString(key).ToString();
                            fileContentAux.Content = iTextSharp.text.pdf.PdfReader.GetStreamBytes(fileStream);
                            fileContentAux.Dictionary = fileArray;
                            fileContent.Add(fileContentAux);
                        }
                    }
                }
            }


            return fileContent;
        }



        /// <summary>
        /// Fills the template by replacing !!token!! placeholders; Replace swaps every occurrence
        /// and skips tokens that aren't present. HtmlEncode escapes characters such as &amp; and
        /// &lt; so text read from the PDF can't break the XML markup.
        /// </summary>
        private string doWriteXml(TextData data)
        {
            string xml = Resources.xrechnung_einfach_template;
            xml = xml.Replace("!!rechnungsnummer!!", System.Net.WebUtility.HtmlEncode(data.Rechnungsnummer));
            xml = xml.Replace("!!rechnungsdatum!!", data.getRechnungsdatumForXml());
            xml = xml.Replace("!!seller_complete!!", System.Net.WebUtility.HtmlEncode(MIBELIXData.getSellerComplete()));
            xml = xml.Replace("!!gesamt_netto!!", System.Net.WebUtility.HtmlEncode(data.GesamtbetragNetto));
            xml = xml.Replace("!!seller_name!!", System.Net.WebUtility.HtmlEncode(MIBELIXData.NAME));
            // eGdi uses the base seller phone, email, IBAN and BIC. Any other program value uses
            // the _BANCO fields.
            xml = xml.Replace("!!seller_phone!!", System.Net.WebUtility.HtmlEncode((_program == MyEnums.eProgram.eGdi) ? MIBELIXData.PHONE : MIBELIXData.PHONE_BANCO));
            xml = xml.Replace("!!seller_zip!!", System.Net.WebUtility.HtmlEncode(MIBELIXData.PLZ));
            xml = xml.Replace("!!seller_street!!", System.Net.WebUtility.HtmlEncode(MIBELIXData.STRASSE));
            xml = xml.Replace("!!seller_city!!", System.Net.WebUtility.HtmlEncode(MIBELIXData.ORT));
            xml = xml.Replace("!!seller_email!!", System.Net.WebUtility.HtmlEncode((_program == MyEnums.eProgram.eGdi) ? MIBELIXData.EMAIL : MIBELIXData.EMAIL_BANCO));
            xml = xml.Replace("!!seller_ustid!!", System.Net.WebUtility.HtmlEncode(MIBELIXData.UST_ID));
            xml = xml.Replace("!!buyer_number!!", System.Net.WebUtility.HtmlEncode(data.KundenNummer));
            xml = xml.Replace("!!buyer_name!!", System.Net.WebUtility.HtmlEncode(data.KundenName));
            xml = xml.Replace("!!buyer_zip!!", System.Net.WebUtility.HtmlEncode(data.KundenPlz));
            xml = xml.Replace("!!buyer_street!!", System.Net.WebUtility.HtmlEncode(data.KundenStrasse));
            xml = xml.Replace("!!buyer_city!!", System.Net.WebUtility.HtmlEncode(data.KundenOrt));
            xml = xml.Replace("!!seller_iban!!", System.Net.WebUtility.HtmlEncode((_program == MyEnums.eProgram.eGdi)?MIBELIXData.IBAN:MIBELIXData.IBAN_BANCO));
            xml = xml.Replace("!!seller_bic!!", System.Net.WebUtility.HtmlEncode((_program == MyEnums.eProgram.eGdi)?MIBELIXData.BIC:MIBELIXData.BIC_BANCO));
            xml = xml.Replace("!!mwst!!", System.Net.WebUtility.HtmlEncode(data.Mwst));

            if (_program == MyEnums.eProgram.eGdi)
            {
                xml = xml.Replace("!!zahlungsbedingungen!!", System.Net.WebUtility.HtmlEncode(MIBELIXData.ZAHLUNGS_BEDINGUNGEN));
            }
            else
            {
                // Programs other than eGdi get this fixed text instead of ZAHLUNGS_BEDINGUNGEN.
                xml = xml.Replace("!!zahlungsbedingungen!!", "Bereits bezahlt");
            }
            xml = xml.Replace("!!gesamt_brutto!!", System.Net.WebUtility.HtmlEncode(data.GesamtbetragBrutto));

            // The work folder already exists at this point, because doCopyToWorkingDir ran first.
            string sTempDir = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "work");
            string filenameXml = System.IO.Path.Combine(sTempDir, XML_FILE_NAME);
            System.IO.File.WriteAllText(filenameXml, xml, Encoding.UTF8);
            return filenameXml;
        }

        /// <summary>
        /// Deletes every file in the work folder, so files left by an earlier run are gone. This
        /// also lets CopyTo, which doesn't overwrite, create work.pdf. Subfolders are left in
        /// place.
        /// </summary>
        private string doCopyToWorkingDir()
        {
            string sTempDir = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "work");

            if (!System.IO.Directory.Exists(sTempDir))
            {
                System.IO.Directory.CreateDirectory(sTempDir);
            }

            foreach (string file in System.IO.Directory.GetFiles(sTempDir))
            {
                System.IO.File.Delete(file);
            }

            System.IO.FileInfo fileInfo = new System.IO.FileInfo(_sourceFilename);
            string workFilename = System.IO.Path.Combine(sTempDir, WORKING_PDF_NAME);
            fileInfo.CopyTo(workFilename);
            return workFilename;

        }

        /// <summary>
        /// Runs pdftotext synchronously with simple layout and UTF-8 output, writing text.txt
        /// beside the working copy. Exit codes 1, 2, 3, 98 and 99 throw; every other code returns
        /// the text path just as 0 does.
        /// </summary>
        private string extractText(string filenameWork)
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(filenameWork);

            ProcessStartInfo startInfo = new ProcessStartInfo(PDF_TO_TEXT_EXE);
            startInfo.UseShellExecute = false;
            string args = "-simple -enc UTF-8 ";
            args += "\"" + filenameWork + "\" ";


            args += "\"" + System.IO.Path.Combine(fileInfo.DirectoryName, TEXT_FILE_NAME) + "\"";
            startInfo.Arguments = args;

            Process exeProcess = new Process();
            exeProcess.StartInfo = startInfo;
            exeProcess.Start();
            exeProcess.WaitForExit();
            int exitCode = exeProcess.ExitCode;

            switch (exitCode)
            {
                case 0:       // No error
                    break;
                case 1:       // Error opening a PDF file.
                    throw new Exception("Error opening a PDF file.");
                case 2:       // Error opening an output file.
                    throw new Exception("Error opening an output file.");
                case 3:       // Error related to PDF permissions.
                    throw new Exception("Error related to PDF permissions.");
                case 98:       // Out of memory.
                    throw new Exception("Out of memory.");
                case 99:      // Other error.
                    throw new Exception("Other error.");

            }

            return System.IO.Path.Combine(fileInfo.DirectoryName, TEXT_FILE_NAME);
        }

        private TextData readTextFromFile(string filenameText)
        {
            TextData data = new TextData();
            data.fillFromFile(filenameText, _program);
            return data;

        }

        /// <summary>
        /// Shows the parsed values as a modal OK box for the user to check. _parent may be null.
        /// </summary>
        private void showEndMessage(TextData data)
        {
            string text = "Folgende Rechnungsdaten wurden für die eRechnung verwendet. \n\n";
            text += "Bitte überprüfen ob die ausgelesenen Daten stimmen, falls nicht bitte Herrn Mustermann Bescheid geben.\n\n";
            text += data.ToMsgBox();

            text += System.Environment.NewLine + "Die von Ihnen ausgewählte PDF ist nun mit einer eRechnung ausgestattet.\n\n";
            text += "Das Programm wird nun beendet.";
            System.Windows.Forms.MessageBox.Show(_parent,text, "Bitte Daten überprüfen.", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);

        }

        /// <summary>
        /// Reads the manifest resource assemblyName.filename from the assembly loaded by that name;
        /// for example, ("t.xml", "App") reads App.t.xml. A missing resource gives a null stream,
        /// which makes the StreamReader constructor throw.
        /// </summary>
        public string GetResourceFileText(string filename, string assemblyName)
        {
            string result = string.Empty;

            using (Stream stream = Assembly.Load(assemblyName).
                       GetManifestResourceStream(assemblyName + "." + filename))
            { 
                using (StreamReader sr = new StreamReader(stream))
                {
                    result = sr.ReadToEnd();
                }
            }
            return result;
        }
    }
    }
