/*
 * Mutable employee record with name, credential, contact and status fields. Status and duty flags
 * are plain ints, and nothing here validates or changes any value.
 */
namespace GalsaTo.Models
{
    public class Employee
    {
        public int Id { set; get; }
        public string Long_Name { set; get; }
        public string Short_Name { set; get; }
        public string Authorization { set; get; }
        public string Password { set; get; }
        public string Email { set; get; }
        public int Status { set; get; }
        public int On_Duty { set; get; }
        public string Vec { set; get; }
        public string Vec_Pmp_Pos { set; get; }
        public int Max_Orders { set; get; }
    }
}
