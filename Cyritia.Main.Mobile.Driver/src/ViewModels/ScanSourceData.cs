/*
 * Carries nullable Pod and HUB settings as plain settable properties with no logic of its own, so
 * every value can be left null, apart from false or zero.
 */
namespace Cyritia.Main.Mobile.Driver.ViewModels;

public class ScanSourceData
{
    public bool? PodNameAlwaysOptional { get; set; }

    public bool? PodSignatureAlwaysOptional { get; set; }

    public bool? PodRemarkAlwaysOptional { get; set; }

    public bool? PodCommentAlwaysOptional { get; set; }

    public bool? PodPictureAlwaysOptional { get; set; }

    public bool? PodLockMainPodType { get; set; }

    public int? PodCustomerDefaultPodType { get; set; }

    public bool? HUB_OptionalPODOnArrival { get; set; }

    public bool? HUB_ForcePODOnArrival { get; set; }
}
