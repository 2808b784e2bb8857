/*
 * Gives the EBICS wizard an in-memory contact folder. Add and Remove change a private list. Count
 * and GetEnumerator read that same list, so contacts added during one wizard run can be seen
 * through the folder.
 */
using System;
using System.Collections;
using Galvira.EBICS;
using System.Collections.Generic;

namespace Mibelix.Banco.NetClient
{
    public class MibelixContactFolder : IEbicsContactFolder
    {
        /// <summary>
        /// Starts empty for each folder instance. Duplicates are allowed, and Remove drops only the
        /// first matching entry.
        /// </summary>
        private List<EbicsContact> contacts = new List<EbicsContact>();

        public void Add(EbicsContact aContact)
        {
            contacts.Add(aContact);
        }

        public void Remove(EbicsContact aContact)
        {
            contacts.Remove(aContact);
        }

        public void Update(EbicsContact aContact)
        {
            throw new NotImplementedException();
        }

        public void CopyTo(Array array, int index)
        {
            throw new NotImplementedException();
        }

        public int Count
        {
            get { return contacts.Count; }
        }

        public bool IsSynchronized
        {
            get { throw new NotImplementedException(); }
        }

        public object SyncRoot
        {
            get { throw new NotImplementedException(); }
        }

        public IEnumerator GetEnumerator()
        {
            return contacts.GetEnumerator();
        }

        EbicsContact[] IEbicsContactFolder.LoadAllContacts()
        {
            throw new NotImplementedException();
        }
    }
}
