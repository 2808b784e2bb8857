// Ersatz (Stub) für Galvira.EBICS.IEbicsContactFolder aus dem nicht erhältlichen Galvira-Kern; nur die
// Member, die MibelixContactFolder (018) ausführt: ein Ordner von Kontakten als ICollection.
using System.Collections;

namespace Galvira.EBICS
   {

   public interface IEbicsContactFolder : ICollection
   {
   void Add(EbicsContact aContact);
   void Remove(EbicsContact aContact);
   void Update(EbicsContact aContact);
   EbicsContact[] LoadAllContacts();
   }

   }
