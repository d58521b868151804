/*
 * Property-only base model with an integer id, a name and two bool flags.
 */
namespace Cyritia.Main.Mobile.Driver.Models
{
    public class ModelBase
    {
        public int XXX_Id { get; set; }
        public string ModelName { get; set; }
        public bool Active { get; set; }
        public bool Default { get; set; }
    }
}
