/*
 * Options are held as public fields with no logic or checks; Einzeilig, Querformat and Result
 * start false, and the rest keep their type defaults until set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Grids
{
    public class DruckOptionen
    {
        public DruckModus Modus;
        public DruckBereich Bereich;
        public DruckDarstellung Darstellung;
        public MibelixBereich Zeitraum;
        public string Von;
        public string Bis;
        public bool Saldo;
        public bool Einzeilig = false;
        public bool Querformat = false;
        /// <summary>
        /// Result is never set here, so callers must set it.
        /// </summary>
        public bool Result = false;
    }
}
