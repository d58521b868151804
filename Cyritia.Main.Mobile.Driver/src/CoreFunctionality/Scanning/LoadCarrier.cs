/*
 * Holds one load carrier record. The DataAnnotations attributes require OFF_Id and LCA_Id to be at
 * least 1, a reference id, and a non-negative PAC_Count, but they take effect only when a
 * validator runs over the object.
 */
using Microsoft.Maui.Controls.Internals;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning;
using System.ComponentModel.DataAnnotations;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning
{
    public class LoadCarrier
    {
        [Range(1, int.MaxValue)]
        public int OFF_Id { get; set; }
        [Range(1, int.MaxValue)]
        public int LCA_Id { get; set; }
        [Required]
        public string LCA_ReferenceId { get; set; }
        public DateTime LCA_DateCreated { get; set; }
        [Range(0, int.MaxValue)]
        public int PAC_Count { get; set; }
        public DateTime? PSC_LastScanTime { get; set; }       
    }
}
