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

        public User isUserExists(User user)
        {
            return GetUserById(user.Email);
        }

        // The name claim holds the user's email.
        public User GetUserById(string userName)
        {
            return _context.User.FirstOrDefault(x => x.Email == userName);
        }

        public Employee GetEmployeeIdByUserId(User user)
        {
            return _context.Employees.Include(x => x.Company).FirstOrDefault(x => x.UserId == user.ID);
        }
    }
}
