/*
 * Looks users up by email, finds the employee row for a user, and hashes and verifies passwords
 * with the Identity PasswordHasher. Controllers build it around their own context for each call.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Mutual_Transfer_Project.Models;

namespace Mutual_Transfer_Project.Data
{
    public class UserService
    {
        private readonly ApplicationDbContext _context;

        public UserService(ApplicationDbContext context)
        {
            _context = context;
        }

        public User FindUser(User user)
        {
            // Only the email of the passed user is used; its password and ID are ignored.
            return GetUserByEmail(user.Email);
        }

        // The name claim holds the user's email.
        public User GetUserByEmail(string email)
        {
            // Returns null when no user has this email.
            return _context.User.FirstOrDefault(x => x.Email == email);
        }

        public Employee GetEmployeeByUser(User user)
        {
            // Include loads the employee's Company in the same query; user must not be null, since
            // its ID is read, and null comes back when no employee has that UserId.
            return _context.Employees.Include(x => x.Company).FirstOrDefault(x => x.UserId == user.ID);
        }

        // Passwords are stored as salted hashes, never as typed.
        public static string HashPassword(User user, string password)
        {
            // Two calls with the same password give different strings, so a stored hash can only
            // be checked with VerifyHashedPassword, never compared for equality.
            return new PasswordHasher<User>().HashPassword(user, password);
        }

        public static bool IsPasswordRight(User user, string password)
        {
            // A null password is refused before verification; SuccessRehashNeeded still counts as
            // a match because only Failed is rejected.
            return password != null && new PasswordHasher<User>().VerifyHashedPassword(user, user.Password, password) != PasswordVerificationResult.Failed;
        }
    }
}
