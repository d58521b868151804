/*
 * Property-only model holding name, info and number strings, an untyped EmployeeOrVehicle object,
 * two integer ids and an Active flag.
 */
namespace Cyritia.Main.Mobile.Driver.Models
{
    public class LoginResource
    {
        public string Name { get; set; }
        public string Info { get; set; }
        public string Number { get; set; }
        public object EmployeeOrVehicle { get; set; }
        public int XXX_Id { get; set; }
        public int OFF_Id { get; set; }
        public bool Active { get; set; }
    }
}
