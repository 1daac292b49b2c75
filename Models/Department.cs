/*
 * Department lookup row whose ID and Title fill the sign-up list.
 */
namespace Mutual_Transfer_Project.Models
{
    public class Department
    {
        public int ID { get; set; }
        public string Title { get; set; }
    }
}
