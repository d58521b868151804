/*
 * Resolves and attaches a shipment's child objects during version-2 deserialization, and adds
 * helpers for date age, pending sync, scan state and time shifting.
 * DeserializeV2GetOrCreateChildObject maps a table row to an existing child or a fresh one and
 * records which case it was in tableData.Exists. DeserializeV2AddChildObject reads that same flag
 * and, for a fresh child, stores it in the collection for its type. Addresses are kept in four
 * fields (from, to, delivery from, delivery to), not in a collection. The scan flag is computed
 * lazily through a virtual hook and cached until ClearScanStatusCache resets it.
 */
using System;
using System.Collections.Generic;

namespace Cyritia.Main.Mobile.SyncData
{
	public partial class Shipment : SyncBase
	{
		// Backing fields
		private bool? _scanned = null;

		// Deserialization
		protected override bool DeserializeV2AddChildObject(TableData tableData, SyncBase syncObject, SerializeMethod method, List<SyncBase> changes)
		{
			// An object already found by DeserializeV2GetOrCreateChildObject returns true at once
			// and is not added a second time. Otherwise the object goes into the collection for
			// its runtime type and Exists is set, so a repeat call with the same tableData returns
			// true. The checks are separate ifs, not else-ifs, so an object that matches several
			// of these types is added under each. Every path past this early return ends in false,
			// whether or not a type matched.
			if (tableData.Exists)
				return true;

			// An Address is not stored in a collection, because
			// DeserializeV2GetOrCreateChildObject already put it in one of the address fields. It
			// is appended to the caller's changes list, which is dereferenced without a null
			// check.
			if (syncObject is Address)
			{
				var a = syncObject as Address;
				tableData.Exists = true;
				changes!.Add(a!);
			}

			if (syncObject is ShipmentPodType)
			{
				var h = syncObject as ShipmentPodType;
				_shipmentPodType.Add(h!);
				tableData.Exists = true;
			}

			if (syncObject is ShipmentPodSuggestion)
			{
				var m = syncObject as ShipmentPodSuggestion;
				_shipmentPodSuggestion.Add(m!);
				tableData.Exists = true;
			}

			if (syncObject is ShipmentPod)
			{
				var o = syncObject as ShipmentPod;
				_shipmentPod.Add(o!);
				tableData.Exists = true;
			}

			if (syncObject is ShipmentAddServiceType)
			{
				var r = syncObject as ShipmentAddServiceType;
				_shipmentAddServiceType.Add(r!);
				tableData.Exists = true;
			}

			if (syncObject is ShipmentAddService)
			{
				var t = syncObject as ShipmentAddService;
				_shipmentAddService.Add(t!);
				tableData.Exists = true;
			}

			if (syncObject is ShipmentDamage)
			{
				var v = syncObject as ShipmentDamage;
				_shipmentDamage.Add(v!);
				tableData.Exists = true;
			}

			if (syncObject is ShipmentStatus)
			{
				var x = syncObject as ShipmentStatus;
				_shipmentStatus.Add(x!);
				tableData.Exists = true;
			}

			if (syncObject is ShipmentStatusLog)
			{
				var y = syncObject as ShipmentStatusLog;
				_shipmentStatusLog.Add(y!);
				tableData.Exists = true;
			}

			if (syncObject is ShipmentChange)
			{
				var z = syncObject as ShipmentChange;
				_shipmentChange.Add(z!);
				tableData.Exists = true;
			}

			if (syncObject is Attachment)
			{
				var aa = syncObject as Attachment;
				_shipmentAttachment.Add(aa!);
				tableData.Exists = true;
			}

			if (syncObject is ShipmentPackage)
			{
				var ab = syncObject as ShipmentPackage;
				_shipmentPackage.Add(ab!);
				tableData.Exists = true;
			}

			if (syncObject is ContainerItem)
			{
				var ac = syncObject as ContainerItem;
				_shipmentContainerItem.Add(ac!);
				tableData.Exists = true;
			}

			if (syncObject is LooseItem)
			{
				var ad = syncObject as LooseItem;
				_shipmentLooseItem.Add(ad!);
				tableData.Exists = true;
			}

			if (syncObject is Lock)
			{
				var ae = syncObject as Lock;
				_shipmentLock.Add(ae!);
				tableData.Exists = true;
			}

			if (syncObject is ShipmentArticle)
			{
				var af = syncObject as ShipmentArticle;
				_shipmentArticle.Add(af!);
				tableData.Exists = true;
			}

			if (syncObject is ShipmentPriceItem)
			{
				var ag = syncObject as ShipmentPriceItem;
				_shipmentPriceItem.Add(ag!);
				tableData.Exists = true;
			}

			if (syncObject is ShipmentProject)
			{
				var ah = syncObject as ShipmentProject;
				_shipmentProject.Add(ah!);
				tableData.Exists = true;
			}

			if (syncObject is ShipmentQuery)
			{
				var ai = syncObject as ShipmentQuery;
				_shipmentQuery.Add(ai!);
				tableData.Exists = true;
			}

			if (syncObject is ShipmentConsignmentAddress)
			{
				var aj = syncObject as ShipmentConsignmentAddress;
				_shipmentConsignmentAddress.Add(aj!);
				tableData.Exists = true;
			}
			return false;
		}

		protected override SyncBase? DeserializeV2GetOrCreateChildObject(TableData tableData, int ACD_OFF_Id, int ACD_Id)
		{
			// Each case either returns a child already held by this shipment with Exists set to
			// true, or builds a new one with Exists set to false. New objects are not stored here
			// except addresses; DeserializeV2AddChildObject attaches the others once it sees
			// Exists is false. A table with no case here returns null.
			switch (tableData.Table)
			{


				case Tables.Address:
					// A key id of zero means the row has no database identity yet, so it is
					// matched by ExtraData instead of by id. Any ExtraData other than 1 or 2 falls
					// through to the break and returns null.
					if (tableData.Key.XXX_Id == 0)
					{
						// We are creating a shipment, we don't have our IDs yet. Extra data indicates which object we are busy creating.
						// 1 = From
						// 2 = To
						if (tableData.ExtraData == 1)
						{
							if (_addressFrom != null)
							{
								tableData.Exists = true;
								return _addressFrom;
							}
							else
							{
								tableData.Exists = false;
								// The new from-address is also used as the delivery from-address.
								// A shipment that is still being created therefore has one shared
								// Address object for both roles.
								_addressFrom = ObjectCreator.InjectedObjectOrDefault.CreateAddressObject();
								_addressFrom.SetIdentityFromKey(tableData.Key);
								_addressFrom.ADR_ACD_OFF_Id = ACD_OFF_Id;
								_addressFrom.ADR_ACD_Id = ACD_Id;
								_deliveryAddressFrom = _addressFrom;

								return _addressFrom;
							}
						}
						else if (tableData.ExtraData == 2)
						{
							if (_addressTo != null)
							{
								tableData.Exists = true;
								return _addressTo;
							}
							else
							{
								tableData.Exists = false;
								_addressTo = ObjectCreator.InjectedObjectOrDefault.CreateAddressObject();
								_addressTo.SetIdentityFromKey(tableData.Key);
								_addressTo.ADR_ACD_OFF_Id = ACD_OFF_Id;
								_addressTo.ADR_ACD_Id = ACD_Id;
								_deliveryAddressTo = _addressTo;

								return _addressTo;
							}
						}
					}
					else if (tableData.Key.XXX_Id == SHI_ADR_Id_From)
					{
						if (_addressFrom != null)
						{
							tableData.Exists = true;
							return _addressFrom;
						}
						else
						{
							tableData.Exists = false;
							_addressFrom = ObjectCreator.InjectedObjectOrDefault.CreateAddressObject();
							_addressFrom.SetIdentityFromKey(tableData.Key);
							_addressFrom.ADR_ACD_OFF_Id = ACD_OFF_Id;
							_addressFrom.ADR_ACD_Id = ACD_Id;
							// Only addresses resolved by a real id get the back-reference to this
							// shipment. The zero-id branches and the delivery branches leave
							// Shipment unset.
							_addressFrom.Shipment = this;

							// When the from id and the delivery-from id match, the delivery field
							// points at the same object, so the row is built only once. For
							// example, if both ids are 42, one Address fills both fields.
							if (_SHI_ADR_Id_From == _SHI_ADR_Id_DeliveryFrom)
							{
								_deliveryAddressFrom = _addressFrom;
							}
							return _addressFrom;
						}
					}
					else if (tableData.Key.XXX_Id == SHI_ADR_Id_To)
					{
						if (_addressTo != null)
						{
							tableData.Exists = true;
							return _addressTo;
						}
						else
						{
							tableData.Exists = false;
							_addressTo = ObjectCreator.InjectedObjectOrDefault.CreateAddressObject();
							_addressTo.SetIdentityFromKey(tableData.Key);
							_addressTo.ADR_ACD_OFF_Id = ACD_OFF_Id;
							_addressTo.ADR_ACD_Id = ACD_Id;
							_addressTo.Shipment = this;
							// This does for the to-address what the matching from-address check
							// above does: equal ids give one shared object.
							if (_SHI_ADR_Id_To == _SHI_ADR_Id_DeliveryTo)
							{
								_deliveryAddressTo = _addressTo;
							}
							return _addressTo;
						}
					}
					else if (tableData.Key.XXX_Id == SHI_ADR_Id_DeliveryFrom)
					{
						// A key that equals SHI_ADR_Id_From has already been taken by the earlier
						// branch. So in this branch the else path runs and builds a new delivery
						// address.
						if (tableData.Key.XXX_Id == SHI_ADR_Id_From && _deliveryAddressFrom != null)
						{
							tableData.Exists = true;
							return _deliveryAddressFrom;
						}
						else
						{
							tableData.Exists = false;
							_deliveryAddressFrom = ObjectCreator.InjectedObjectOrDefault.CreateAddressObject();
							_deliveryAddressFrom.SetIdentityFromKey(tableData.Key);
							_deliveryAddressFrom.ADR_ACD_OFF_Id = ACD_OFF_Id;
							_deliveryAddressFrom.ADR_ACD_Id = ACD_Id;

							return _deliveryAddressFrom;
						}
					}
					else if (tableData.Key.XXX_Id == SHI_ADR_Id_DeliveryTo)
					{
						// A key that equals SHI_ADR_Id_To has already been taken by the earlier
						// branch. So in this branch the else path runs and builds a new delivery
						// to-address.
						if (tableData.Key.XXX_Id == SHI_ADR_Id_To && _deliveryAddressTo != null)
						{
							tableData.Exists = true;
							return _deliveryAddressTo;
						}
						else
						{
							tableData.Exists = false;
							_deliveryAddressTo = ObjectCreator.InjectedObjectOrDefault.CreateAddressObject();
							_deliveryAddressTo.SetIdentityFromKey(tableData.Key);
							_deliveryAddressTo.ADR_ACD_OFF_Id = ACD_OFF_Id;
							_deliveryAddressTo.ADR_ACD_Id = ACD_Id;

							return _deliveryAddressTo;
						}
					}
					// A non-zero id that matches none of the four shipment address ids ends here,
					// and the method returns null.
					break;

				case Tables.ShipmentPodType:
					// Collection lookup is by the full row key, so only a child with the same
					// identity is reused.
					if (_shipmentPodType.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentPodType[tableData.Key];
					}

					tableData.Exists = false;
					ShipmentPodType h = ObjectCreator.InjectedObjectOrDefault.CreateShipmentPodTypeObject();
					h.SetIdentityFromKey(tableData.Key);

					return h;

				case Tables.ShipmentPodSuggestion:
					if (_shipmentPodSuggestion.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentPodSuggestion[tableData.Key];
					}

					tableData.Exists = false;
					ShipmentPodSuggestion m = ObjectCreator.InjectedObjectOrDefault.CreateShipmentPodSuggestionObject();
					m.SetIdentityFromKey(tableData.Key);

					return m;

				case Tables.ShipmentPod:
					if (_shipmentPod.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentPod[tableData.Key];
					}

					tableData.Exists = false;
					ShipmentPod o = ObjectCreator.InjectedObjectOrDefault.CreateShipmentPodObject();
					o.SetIdentityFromKey(tableData.Key);
					// Only some child types get the ACD_OFF_Id and ACD_Id values at creation:
					// pods, add-services, damages, status logs, changes, packages and price items.
					// The others keep whatever their factory gives them.
					o.SHP_ACD_OFF_Id = ACD_OFF_Id;
					o.SHP_ACD_Id = ACD_Id;

					return o;

				case Tables.ShipmentAddServiceType:
					if (_shipmentAddServiceType.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentAddServiceType[tableData.Key];
					}

					tableData.Exists = false;
					ShipmentAddServiceType r = ObjectCreator.InjectedObjectOrDefault.CreateShipmentAddServiceTypeObject();
					r.SetIdentityFromKey(tableData.Key);

					return r;

				case Tables.ShipmentAddService:
					if (_shipmentAddService.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentAddService[tableData.Key];
					}

					tableData.Exists = false;
					ShipmentAddService t = ObjectCreator.InjectedObjectOrDefault.CreateShipmentAddServiceObject();
					t.SetIdentityFromKey(tableData.Key);
					t.SHA_ACD_OFF_Id = ACD_OFF_Id;
					t.SHA_ACD_Id = ACD_Id;

					return t;

				case Tables.ShipmentDamage:
					if (_shipmentDamage.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentDamage[tableData.Key];
					}

					tableData.Exists = false;
					ShipmentDamage v = ObjectCreator.InjectedObjectOrDefault.CreateShipmentDamageObject();
					v.SetIdentityFromKey(tableData.Key);
					v.DAM_ACD_OFF_Id = ACD_OFF_Id;
					v.DAM_ACD_Id = ACD_Id;

					return v;

				case Tables.ShipmentStatus:
					if (_shipmentStatus.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentStatus[tableData.Key];
					}

					tableData.Exists = false;
					ShipmentStatus x = ObjectCreator.InjectedObjectOrDefault.CreateShipmentStatusObject();
					x.SetIdentityFromKey(tableData.Key);

					return x;

				case Tables.ShipmentStatusLog:
					if (_shipmentStatusLog.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentStatusLog[tableData.Key];
					}

					tableData.Exists = false;
					ShipmentStatusLog y = ObjectCreator.InjectedObjectOrDefault.CreateShipmentStatusLogObject();
					y.SetIdentityFromKey(tableData.Key);
					y.SSL_ACD_OFF_Id = ACD_OFF_Id;
					y.SSL_ACD_Id = ACD_Id;

					return y;


				case Tables.ShipmentChange:
					if (_shipmentChange.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentChange[tableData.Key];
					}

					tableData.Exists = false;
					ShipmentChange z = ObjectCreator.InjectedObjectOrDefault.CreateShipmentChangeObject();
					z.SetIdentityFromKey(tableData.Key);
					z.SCH_ACD_OFF_Id = ACD_OFF_Id;
					z.SCH_ACD_Id = ACD_Id;

					return z;

				case Tables.Attachment:
					if (_shipmentAttachment.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentAttachment[tableData.Key];
					}

					tableData.Exists = false;
					Attachment aa = ObjectCreator.InjectedObjectOrDefault.CreateAttachmentObject();
					aa.SetIdentityFromKey(tableData.Key);

					return aa;

				case Tables.ShipmentPackage:
					if (_shipmentPackage.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentPackage[tableData.Key];
					}

					tableData.Exists = false;
					ShipmentPackage ab = ObjectCreator.InjectedObjectOrDefault.CreateShipmentPackageObject();
					ab.SetIdentityFromKey(tableData.Key);
					ab.SPA_ACD_OFF_Id = ACD_OFF_Id;
					ab.SPA_ACD_Id = ACD_Id;

					return ab;

				case Tables.ShipmentArticle:
					if (_shipmentArticle.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentArticle[tableData.Key];
					}

					tableData.Exists = false;
					ShipmentArticle ac = ObjectCreator.InjectedObjectOrDefault.CreateShipmentArticleObject();
					ac.SetIdentityFromKey(tableData.Key);

					return ac;

				case Tables.ShipmentPriceItem:
					if (_shipmentPriceItem.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentPriceItem[tableData.Key];
					}

					tableData.Exists = false;
					ShipmentPriceItem ad = ObjectCreator.InjectedObjectOrDefault.CreateShipmentPriceItemObject();
					ad.SetIdentityFromKey(tableData.Key);
					ad.SPI_ACD_OFF_Id = ACD_OFF_Id;
					ad.SPI_ACD_Id = ACD_Id;

					return ad;

				case Tables.ShipmentProject:
					if (_shipmentProject.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentProject[tableData.Key];
					}

					tableData.Exists = false;
					ShipmentProject ae = ObjectCreator.InjectedObjectOrDefault.CreateShipmentProject();
					ae.SetIdentityFromKey(tableData.Key);

					return ae;

				case Tables.ShipmentQuery:
					if (_shipmentQuery.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentQuery[tableData.Key];
					}

					tableData.Exists = false;
					ShipmentQuery af = ObjectCreator.InjectedObjectOrDefault.CreateShipmentQuery();
					af.SetIdentityFromKey(tableData.Key);

					return af;

				case Tables.ContainerItem:
					if (_shipmentContainerItem.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentContainerItem[tableData.Key];
					}

					tableData.Exists = false;
					// This case uses a plain constructor instead of ObjectCreator, so an injected
					// factory has no effect on container items.
					ContainerItem aj = new ContainerItem();
					aj.SetIdentityFromKey(tableData.Key);

					return aj;

				case Tables.LooseItem:
					if (_shipmentLooseItem.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentLooseItem[tableData.Key];
					}

					tableData.Exists = false;
					LooseItem ag = ObjectCreator.InjectedObjectOrDefault.CreateLooseItemObject();
					ag.SetIdentityFromKey(tableData.Key);

					return ag;

				case Tables.Lock:
					if (_shipmentLock.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentLock[tableData.Key];
					}

					tableData.Exists = false;
					Lock ah = ObjectCreator.InjectedObjectOrDefault.CreateLockObject();
					ah.SetIdentityFromKey(tableData.Key);

					return ah;

				case Tables.ShipmentConsignmentAddress:
					if (_shipmentConsignmentAddress.Contains(tableData.Key))
					{
						tableData.Exists = true;
						return _shipmentConsignmentAddress[tableData.Key];
					}

					tableData.Exists = false;
					ShipmentConsignmentAddress ai = ObjectCreator.InjectedObjectOrDefault.CreateShipmentConsignmentAddress();
					ai.SetIdentityFromKey(tableData.Key);

					return ai;
			}

			return null;
		}


		/// <summary>
		/// The check works at whole-day precision and ignores the time of day. The shipment date is
		/// used when it is set (not default), otherwise the order date. For example, a shipment
		/// dated the day before date is old, but one dated the same day is not, at any hour.
		/// </summary>
		public bool Old(DateTime date)
		{
			if (SHI_ShipmentDate != default(DateTime))
			{
				if (DateTime.Compare(SHI_ShipmentDate.Date, date.Date) < 0)
				{
					return true;
				}

				return false;
			}

			if (DateTime.Compare(SHI_OrderDate.Date, date.Date) < 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns false as soon as any address field or any child in the collections checked below
		/// still has SyncRequired. Empty collections and null address fields count as transferred.
		/// Pod types, pod suggestions, add-service types, damages, statuses, articles, projects,
		/// queries and consignment addresses are not checked.
		/// </summary>
		public bool AllDataTransferred()
		{
			if (_addressFrom != null && _addressFrom.SyncRequired)
				return false;

			if (_addressTo != null && _addressTo.SyncRequired)
				return false;

			if (_deliveryAddressFrom != null && _deliveryAddressFrom.SyncRequired)
				return false;

			if (_deliveryAddressTo != null && _deliveryAddressTo.SyncRequired)
				return false;

			foreach (ShipmentAddService c in _shipmentAddService)
			{
				if (c.SyncRequired)
					return false;
			}

			foreach (ShipmentPod c in _shipmentPod)
			{
				if (c.SyncRequired)
					return false;
			}

			foreach (ShipmentStatusLog c in _shipmentStatusLog)
			{
				if (c.SyncRequired)
					return false;
			}

			foreach (ShipmentChange c in _shipmentChange)
			{
				if (c.SyncRequired)
					return false;
			}

			foreach (Attachment c in _shipmentAttachment)
			{
				if (c.SyncRequired)
					return false;
			}

			foreach (ShipmentPackage c in _shipmentPackage)
			{
				if (c.SyncRequired)
					return false;
			}

			foreach (ContainerItem c in _shipmentContainerItem)
			{
				if (c.SyncRequired)
					return false;
			}

			foreach (LooseItem c in _shipmentLooseItem)
			{
				if (c.SyncRequired)
					return false;
			}

			foreach (Lock c in _shipmentLock)
			{
				if (c.SyncRequired)
					return false;
			}

			foreach (ShipmentPriceItem c in _shipmentPriceItem)
			{
				if (c.SyncRequired)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Empty virtual hook; derived classes decide what, if anything, to clear.
		/// </summary>
		public virtual void ClearCache()
		{

		}

		/// <summary>
		/// The first read calls GetScanStatus and caches the answer in _scanned. Later reads return
		/// the cached value until ClearScanStatusCache sets it back to null. After the first read
		/// _scanned always has a value, so the false fallback only applies while it is unset.
		/// </summary>
		public bool Scanned
		{
			get
			{
				if (!_scanned.HasValue)
					_scanned = GetScanStatus();
				return _scanned.GetValueOrDefault(false);
			}
		}

		/// <summary>
		/// Base implementation reports not scanned; derived classes override it to supply the value
		/// that Scanned caches.
		/// </summary>
		public virtual bool GetScanStatus()
		{
			return false;
		}

		/// <summary>
		/// Base implementation rejects every scan, for both delivery values.
		/// </summary>
		public virtual bool ValidScan(bool delivery)
		{
			return false;
		}

		public bool? SHI_ServiceTypeAllowAddPackage
		{
			get => _SHI_ServiceTypeAllowAddPackage;
			// Nothing is recorded when the new value equals the old one; null to null counts as
			// equal, but null to false is a change. RegisterChange is called while the field still
			// holds the old value, and then the data-changed flag is raised.
			set
			{
				if (_SHI_ServiceTypeAllowAddPackage != value)
				{
					RegisterChange(153, value, nameof(SHI_ServiceTypeAllowAddPackage));
					_SHI_ServiceTypeAllowAddPackage = value;
					SetDataChanged(true, nameof(SHI_ServiceTypeAllowAddPackage));
				}
			}
		}
		/// <summary>
		/// With recurse set, each package's cache is cleared too, with recurse passed as false so
		/// the reset goes only one level down.
		/// </summary>
		public void ClearScanStatusCache(bool recurse)
		{
			_scanned = null;

			if (recurse)
			{
				foreach (ShipmentPackage p in ShipmentPackage)
					p.ClearScanStatusCache(false);
			}
		}

		/// <summary>
		/// The AdjustedTimes guard makes the shift apply once per object, so a repeated call cannot
		/// move the date twice. Only the order date is shifted, not the shipment date. For example,
		/// ticks equal to TimeSpan.TicksPerHour moves the order date one hour later, and a second
		/// call does nothing.
		/// </summary>
		public override void AdjustTimes(long ticks)
		{
			if (!AdjustedTimes)
			{
				SHI_OrderDate = SHI_OrderDate.AddTicks(ticks);
				AdjustedTimes = true;
			}
		}
	}
}
