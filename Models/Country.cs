/*
 * Country lookup row; sign-up adds an unsaved placeholder with ID 0.
 */
namespace Mutual_Transfer_Project.Models
{
    public class Country
    {
        public int ID { get; set; }
        public string Title { get; set; }
    }
}
