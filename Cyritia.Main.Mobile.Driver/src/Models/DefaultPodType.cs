/*
 * Adapts a synced proof-of-delivery type record to the app's ModelBase. It copies the record's id,
 * name, active and default flags into the base fields, and its delivery and pickup flags into
 * public fields. Every other property reads straight through to the wrapped record. Each of them
 * yields 0, false or an empty string when no record is held, as after the parameterless
 * constructor.
 */
namespace Cyritia.Main.Mobile.Driver.Models
{
    public class DefaultPodType : ModelBase
    {
        SyncData.DefaultPodType _podType;

        /// <summary>
        /// Copied once from POT_SetDelivery and POT_SetPickup when the object is built; later edits
        /// to the record do not reach these fields.
        /// </summary>
        public bool SetsDelivery, SetsPickup;

        /// <summary>
        /// The null fallbacks apply only to instances made with the parameterless constructor,
        /// because the other constructor reads its argument directly.
        /// </summary>
        public int DPT_Id => _podType?.DPT_Id ?? 0;
        public int DPT_DPT_Id_Main => _podType?.DPT_DPT_Id_Main ?? 0;
        public bool DPT_NameMandatory => _podType?.DPT_NameMandatory ?? false;
        public bool DPT_SignatureMandatory => _podType?.DPT_SignatureMandatory ?? false;
        public bool DPT_RemarkMandatory => _podType?.DPT_RemarkMandatory ?? false;
        public bool DPT_CommentMandatory => _podType?.DPT_CommentMandatory ?? false;
        public bool DPT_PictureMandatory => _podType?.DPT_PictureMandatory ?? false;
        public bool DPT_ScanComment => _podType?.DPT_ScanComment ?? false;
        public bool DPT_ShowSubPodTypes => _podType?.DPT_ShowSubPodTypes ?? false;
        public bool DPT_RequireSubPodTypes => _podType?.DPT_RequireSubPodTypes ?? false;
        public bool DPT_AllowBeforePickup => _podType?.DPT_AllowBeforePickup ?? false;
        public bool DPT_AllowAfterPickup => _podType?.DPT_AllowAfterPickup ?? false;
        public string DPT_Name => _podType?.DPT_Name ?? "";
        public string DPT_Descr => _podType?.DPT_Descr ?? "";
        public string DPT_ExternalId => _podType?.DPT_ExternalId ?? "";
        public string DPT_ExternalIdMain => _podType?.DPT_ExternalIdMain ?? "";
        public bool DPT_Default => _podType?.DPT_Default ?? false;
        public bool DPT_Active => _podType?.DPT_Active ?? false;
        public bool POT_PriceItemMandatory => _podType?.POT_PriceItemMandatory ?? false;
        public bool POT_DeviationMandatory => _podType?.POT_DeviationMandatory ?? false;
        public bool POT_SetsCustomStatus => _podType?.POT_SetsCustomStatus ?? false;
        public int POT_DAT_Id => _podType?.POT_DAT_Id ?? 0;
        public int POT_DAE_Id => _podType?.POT_DAE_Id ?? 0;
        public int POT_DAR_Id => _podType?.POT_DAR_Id ?? 0;
        public int POT_STS_Id_Custom => _podType?.POT_STS_Id_Custom ?? 0;
        public bool POT_MobileMenuOption => _podType?.POT_MobileMenuOption ?? false;

        /// <summary>
        /// podType must not be null, since the assignments below dereference it without a check.
        /// </summary>
        public DefaultPodType(SyncData.DefaultPodType podType)
        {
            _podType = podType;

            XXX_Id = podType.DPT_Id;
            ModelName = podType.DPT_Name;
            Active = podType.DPT_Active;
            Default = podType.DPT_Default;
            SetsDelivery = podType.POT_SetDelivery;
            SetsPickup = podType.POT_SetPickup;
        }

        /// <summary>
        /// Leaves the record null, so every read-through property returns its default and the base
        /// fields are not set here.
        /// </summary>
        public DefaultPodType()
        {
        }
    }
}
