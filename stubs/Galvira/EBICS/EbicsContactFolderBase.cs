// Ersatz (Stub) für Galvira.EBICS.EbicsContactFolderBase aus dem nicht erhältlichen Galvira-Kern;
// nur was EbicsContactFolderZV (055_GalviraEBICS) braucht: die überschriebenen On...-Methoden und
// die öffentlichen Aufrufe, die zu ihnen führen.
using System;

namespace Galvira.EBICS
   {

   public abstract class EbicsContactFolderBase
   {
   /// <summary>Die Bedeutung des Schalters geht aus den Aufrufern nicht hervor; er wird nur gemerkt.</summary>
   protected EbicsContactFolderBase(bool bFlag)
      {
      Flag = bFlag;
      }

   protected bool Flag { get; }

   public void Add(EbicsContact aContact)
      {
      if (aContact == null)
         { throw new ArgumentNullException(nameof(aContact)); }

      OnAdd(aContact);
      }

   public void Remove(EbicsContact aContact)
      {
      if (aContact == null)
         { throw new ArgumentNullException(nameof(aContact)); }

      OnRemove(aContact);
      }

   public void Update(EbicsContact aContact)
      {
      if (aContact == null)
         { throw new ArgumentNullException(nameof(aContact)); }

      OnUpdate(aContact);
      }

   public EbicsContact[] LoadAllContacts()
      {
      return OnLoadAllContacts();
      }

   protected abstract void OnAdd(EbicsContact aContact);
   protected abstract void OnRemove(EbicsContact aContact);
   protected abstract void OnUpdate(EbicsContact aContact);
   protected abstract EbicsContact[] OnLoadAllContacts();
   }

   }
