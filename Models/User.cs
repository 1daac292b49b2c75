/*
 * Login account keyed by Email, which sign-up keeps unique; Password holds the hasher output.
 */
namespace Mutual_Transfer_Project.Models
{
    public class User
    {
        public int ID { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
