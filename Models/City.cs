/*
 * City row tied to its province through ProvinceId.
 */
namespace Mutual_Transfer_Project.Models
{
    public class City
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public int ProvinceId { get; set; }
        public Province Province { get; set; }
    }
}
