/*
 * Plain data holder for a hub: office and hub ids, a name and a secondary text.
 */
namespace Cyritia.Main.Mobile.Driver.Models
{
    public class Hub
    {
        public int OFF_Id { get; set; }
        public int HUB_Id { get; set; }
        public string HUB_Name { get; set; }
        public string SecondaryText { get; set; }
    }
}
