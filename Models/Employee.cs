/*
 * Employee profile created at sign-up; UserId is the ID the database gave the User saved just
 * before, and GetEmployeeByUser loads Company.
 */
namespace Mutual_Transfer_Project.Models
{
    public class Employee
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public int UserId { get; set; }
        public int CompanyId { get; set; }
        public Company Company { get; set; }
        public int DepartmentId { get; set; }
        public int DesignationId { get; set; }
    }
}
