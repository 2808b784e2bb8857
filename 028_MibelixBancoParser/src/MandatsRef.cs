/*
 * Splits a tab-separated mandate string into three parts: index 0 is returned as the reference,
 * index 1 is the date text and index 2 the sequence. Each method catches any exception and then
 * returns the whole input unchanged, so a string with fewer tabs than the wanted index comes back
 * as it was.
 */
using System;

namespace Mibelix.Banco.Parser
    {
    public static class MandatsRef
        {
        static public string Split(string sMandat, ref DateTime dMandat, string sSequenz)
            {
            try
                {
                string[] mandatData = new string[] { "", "", "" };
                // Split replaces the three-element array, so input without a tab yields one
                // element, and index 1 then throws and lands in the catch.
                mandatData = sMandat.Split('\t');
                dMandat = Procs.MibelixProcs.ConvHbci2Date(mandatData[1]);
                sSequenz = mandatData[2];
                return (mandatData[0]);
                }
            catch
                {
                return (sMandat);
                }
            }

        static public string Mandat(string sMandat)
            {
            try
                {
                string[] mandatData = new string[] { "", "", "" };
                // Element 0 always exists after Split, so only null input reaches the catch, which
                // returns null.
                mandatData = sMandat.Split('\t');
                return (mandatData[0]);
                }
            catch
                {
                return (sMandat);
                }
            }

        static public string Sequenz(string sMandat)
            {
            try
                {
                string[] mandatData = new string[] { "", "", "" };
                mandatData = sMandat.Split('\t');
                return (mandatData[2]);
                }
            catch
                {
                return (sMandat);
                }
            }

        static public string Datum(string sMandat)
            {
            try
                {
                string[] mandatData = new string[] { "", "", "" };
                mandatData = sMandat.Split('\t');
                return (mandatData[1]);
                }
            catch
                {
                return (sMandat);
                }
            }
        }
    }
