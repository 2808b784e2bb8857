/*
 * Defines two plain data holders: a settable bag of security, order and mode values, and a list
 * item pairing display text with an integer ID.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Pages
  {
   public class DepotParams
    {
     public string WKN { get; set; } 
     public string ISIN { get; set; }
     public string Bez { get; set; }
     public double StartMenge { get; set; } 
     public double StartPreis{ get; set; }
     public double StartSaldo{ get; set; }
     public string Waehrung{ get; set; }
     public bool EditModus { get; set; }
     public int AuftragID { get; set; }
     public int OrderID { get; set; }
     public bool FromAufstellung { get; set; }
    }

  public class cboiItem
   {
    public string Text { get; set; }
    public  int ID { get; set; }

    /// <summary>
    /// Sets ID to -1 to mark an item created without an ID.
    /// </summary>
    public cboiItem(string sText)
     {
      Text = sText;
      ID = -1;
     }

     public cboiItem(string sText, int id)
     {
      Text = sText;
      ID = id;
     }

     /// <summary>
     /// Controls that display items through ToString show Text instead of the type name.
     /// </summary>
     public override string ToString()
       {
         return Text;
       }
   }
  }
