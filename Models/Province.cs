/*
 * Province row tied to its country through CountryId; the seeded rows use country 1.
 */
namespace Mutual_Transfer_Project.Models
{
    public class Province
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public int CountryId { get; set; }
        public Country Country { get; set; }
    }
}
