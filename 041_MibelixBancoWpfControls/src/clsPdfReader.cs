/*
 * Extracts the literal string tokens from the content streams of every page of a PDF with
 * iTextSharp's tokenizer and returns them joined into one string. For each page it first treats
 * Contents as a single indirect stream. If that throws, it walks Contents as an array of stream
 * references. Strings from the first path end with a newline each, while those from the array path
 * are appended without a separator. A failure outside the per-page handling returns the exception
 * text as the result.
 */
using System;
using System.Linq;
using System.Text;

using iTextSharp.text.pdf;
using System.IO;

namespace Mibelix.Banco.WpfControls
{
    internal static class clsPdfReader
    {
        public static string extractPdfFile(string filePath)
        {
            StringBuilder sb = new StringBuilder();
            // Per-page flag that selects the array fallback; reset at the start of each page so
            // one page's failure does not affect the next.
            bool opOK = true;

            try
            {
                // iTextSharp numbers pages from 1, hence the loop bounds 1 to NumberOfPages
                // inclusive.
                iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(filePath);

                //Loop through each page of the PDF
                for (int page = 1; page <= reader.NumberOfPages; page++)
                {
                    opOK = true;

                    //Get the raw PDF data
                    PdfObject pdfPage = reader.GetPageN(page).Get(PdfName.Contents);

                    try
                    {
                        //Get unfiltered PDF stream
                        PdfObject obj = reader.GetPdfObject(((PrIndirectReference)pdfPage).Number);
                        if (obj.IsStream())
                        {
                            PrStream prstream = (PrStream)obj;

                            //Create a tokenizer for easy parsing of the PDF stream
                            PrTokeniser tokenizer = new PrTokeniser(
                                new RandomAccessFileOrArray(
                                    PdfReader.GetStreamBytes(prstream)));

                            //Scan the stream's tokens for strings
                            try
                            {
                                while (tokenizer.NextToken())
                                {
                                    // Only string operands are kept; operators, numbers such as
                                    // kerning values and names are skipped.
                                    if (tokenizer.TokenType == PrTokeniser.TK_STRING)
                                    {
                                        string value = tokenizer.StringValue;
                                        // Each string gets its own line, so a word split across
                                        // several strings, as in a kerned text array, spreads over
                                        // several lines.
                                        value += System.Environment.NewLine;
                                        sb.Append(value);
                                    }
                                }
                            }
                            finally
                            {
                                // Closing in finally releases the tokenizer even when parsing
                                // throws halfway.
                                tokenizer.Close();
                            }

                        }
                    }
                    catch (Exception)
                    {
                        // Strings already appended before the failure stay in the result.
                        opOK = false;
                    }

                    //Stream was not filtered (or encoded), attempt other logic
                    if (!opOK)
                    {
                        try
                        {
                            // Index kept in step with the foreach so the same element is read
                            // again by position.
                            int arrayElement = 0;

                            //Loop through all stream elements
                            foreach (object arrayItem in ((PdfArray)pdfPage).ArrayList)
                            {
                                //Get the current stream data
                                PrIndirectReference refItem =
                                    (PrIndirectReference)((PdfArray)pdfPage).ArrayList[arrayElement];

                                //Get raw PDF data
                                PdfObject obj = reader.GetPdfObject(refItem.Number);
                                if (obj.IsStream())
                                {
                                    //Get the stream
                                    PrStream prstream = (PrStream)obj;

                                    //Tokenize the stream
                                    PrTokeniser tokenizer = new PrTokeniser(
                                        new RandomAccessFileOrArray(
                                            PdfReader.GetStreamBytes(prstream)));

                                    //Read the tokens from the stream
                                    try
                                    {
                                        while (tokenizer.NextToken())
                                        {
                                            if (tokenizer.TokenType == PrTokeniser.TK_STRING)
                                            {
                                                string value = tokenizer.StringValue;
                                                // Unlike the first path, no newline is added, so
                                                // strings from array streams run together.
                                                sb.Append(value);
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        tokenizer.Close();
                                    }
                                }

                                arrayElement++;
                            }
                        }
                        catch
                        {
                            //Unable to extract data
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors come back as the exception text in place of PDF content.
                return ex.ToString();
            }

            //Return the text collated into a string and add CRLF's
            return sb.ToString();
        }
    }
}
