using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Cyritia.Main.Mobile.SyncData
{
    /// <summary>
    /// BindingList that also keeps a dictionary from keys to items, so lookup by server id or
    /// identity id does not scan the list.
    /// </summary>
    public class ObjectList<T> : BindingList<T>
    {
        private readonly Dictionary<Key, T> _lookupList = new Dictionary<Key, T>();

        /// <summary>
        /// Hides, rather than overrides, the base method; called through a BindingList or IList
        /// reference, the lookup is not updated.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            _lookupList.Clear();
        }

        /// <summary>
        /// Adds the given item and puts it in the internal list.
        /// </summary>
        /// <param name="item"></param>
        public new void Add(T item)
        {
            // An item can be indexed twice, by office and server id and by office and identity id;
            // zero ids are not indexed. A duplicate key replaces the older entry.
            base.Add(item);
            var syncItem = item as SyncBase;
            if (syncItem != null)
            {
                if (syncItem.Key.XXX_Id > 0)
                    _lookupList[new Key(syncItem.Key.OFF_Id, syncItem.Key.XXX_Id, 0)] = item;
                if (syncItem.IdentityId > 0)
                    _lookupList[new Key(syncItem.Key.OFF_Id, 0, syncItem.Key.IdentityId)] = item;
            }
        }

        /// <summary>
        /// Removes the given object from the list and from the lookup list.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public new bool Remove(T item)
        {
            // Lookup entries are dropped before the list removal, even when that removal fails.
            var syncItem = item as SyncBase;
            if (syncItem != null)
            {
                if (syncItem.Key.XXX_Id > 0)
                    _lookupList.Remove(new Key(syncItem.Key.OFF_Id, syncItem.Key.XXX_Id, 0));
                if (syncItem.IdentityId > 0)
                    _lookupList.Remove(new Key(syncItem.Key.OFF_Id, 0, syncItem.Key.IdentityId));
            }
            // An exception from the base removal is reported as false.
            try
            {
                return base.Remove(item);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true if the given key exists in the object.
        /// </summary>
        public bool Contains(Key key)
        {
            return GetKey(key) != null;
        }

        /// <summary>
        /// Builds keys with office 0, while Add stores them with the item's OFF_Id; they match only
        /// when the stored OFF_Id is 0. The server id is tried before the identity id.
        /// </summary>
        private Key GetKey(Key key)
        {
            int id = key.XXX_Id;
            int identityId = key.IdentityId;
            Key origKey = new Key(0, id, 0);
            Key identityKey = new Key(0, 0, identityId);

            if (id > 0 && _lookupList.ContainsKey(origKey))
                return origKey;
            if (identityId > 0 && _lookupList.ContainsKey(identityKey))
                return identityKey;

            return null;
        }

        /// <summary>
        /// Returns the given object based on the key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public T this[Key key]
        {
            get
            {
                var tmpKey = GetKey(key);
                // Returns default(T) when neither key is found instead of throwing.
                return tmpKey == null ? default(T) : _lookupList[tmpKey];
            }
        }
    }
}
