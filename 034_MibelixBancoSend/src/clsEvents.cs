/*
 * Relays progress percentages to subscribers of the static ProgressEvent; with no subscriber
 * attached, CallProgressEvent does nothing.
 */
namespace Mibelix.Banco.Send
{
   internal static class clsEvents
   {
      public delegate void ProgressEventDel(int prozent);
      public static event ProgressEventDel ProgressEvent;
    
        public static void CallProgressEvent(int prozent)
        {
            if (ProgressEvent != null)
            {
                ProgressEvent(prozent);
            }

        }
        
   }
}
