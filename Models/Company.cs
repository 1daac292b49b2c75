/*
 * Company row linked to its city through CityId; sign-up lists companies by ID and Title.
 */
namespace Mutual_Transfer_Project.Models
{
    public class Company
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public int CityId { get; set; }
        public City City { get; set; }
    }
}
