/*
 * Extends the keyed ObjectList so that each added item is linked to the list's owner before it is
 * stored. The owner is fixed at construction, and its runtime type selects which parent link is
 * set: Shipment, ShipmentPod, ShipmentDamage or ShipmentChange. The owner, and any Shipment above
 * it, then has ChildrenSerializedToFile cleared.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Cyritia.Main.Mobile.SyncData
{
    /// <summary>
    /// This is an ObjectList which sets the parent of all items added.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="P"></typeparam>
    public class ObjectListWithParent<T, P> : ObjectList<T>
    {
        private readonly P _parent;

        public List<T> ObjectItems
        {
            // Exposes the backing store directly; items added through it skip SetParent, the
            // lookup dictionary and list-change notifications. The cast holds only while that
            // store is a List<T>.
            get { return (List<T>)Items; }
        }

        public ObjectListWithParent(P parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Hides Add rather than overriding it, so only calls made through an ObjectListWithParent
        /// reference set the parent. The parent is set first, so listeners notified during base.Add
        /// already see the link.
        /// </summary>
        public new void Add(T item)
        {
            SetParent(item);
            base.Add(item);
        }

        private void SetParent(T item)
        {
            if (_parent is Shipment)
            {
                var shItem = item as IShipmentParent;
                if (shItem != null)
                {
                    // P is unconstrained, so the value must pass through object before the cast to
                    // Shipment compiles.
                    shItem.Shipment = (Shipment)(object)_parent;
                    shItem.Shipment.ChildrenSerializedToFile = false;
                }
            }
            else if (_parent is ShipmentPod)
            {
                var shItem = item as IShipmentPodParent;
                if (shItem != null)
                {
                    shItem.ShipmentPod = (ShipmentPod)(object)_parent;
                    shItem.ShipmentPod.ChildrenSerializedToFile = false;
                    if (shItem.ShipmentPod.Shipment != null)
                        shItem.ShipmentPod.Shipment.ChildrenSerializedToFile = false;
                }
            }
            else if (_parent is ShipmentDamage)
            {
                var shItem = item as IShipmentDamage;
                if (shItem != null)
                {
                    shItem.ShipmentDamage = (ShipmentDamage)(object)_parent;
                    shItem.ShipmentDamage.ChildrenSerializedToFile = false;
                    if (shItem.ShipmentDamage != null)
                        shItem.ShipmentDamage.ChildrenSerializedToFile = false;
                }
            }
            else if (_parent is ShipmentChange)
            {
                var shItem = item as ShipmentChangeValue;
                if (shItem != null)
                {
                    shItem.ShipmentChange = (ShipmentChange)(object)_parent;
                    // Copies the change's Shipment onto the value; this is null when the change
                    // has no Shipment.
                    shItem.Shipment = shItem.ShipmentChange.Shipment;
                    shItem.ShipmentChange.ChildrenSerializedToFile = false;
                    if (shItem.ShipmentChange.Shipment != null)
                        shItem.ShipmentChange.Shipment.ChildrenSerializedToFile = false;
                }
            }
        }
    }
}
