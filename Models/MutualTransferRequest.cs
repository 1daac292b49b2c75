/*
 * Request by an employee to move to a city with a given department and designation. ResponceId
 * optionally points at another request of the same type and is null when none is linked;
 * IsAccepted is a flag stored with it.
 */
namespace Mutual_Transfer_Project.Models
{
    public class MutualTransferRequest
    {
        public int ID { get; set; }
        public int EmployeeId { get; set; }
        public Employee Employee { get; set; }
        public int CityId { get; set; }
        public City City { get; set; }
        public int DepartmentId { get; set; }
        public int DesignationId { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }
        public int? ResponceId { get; set; }
        public MutualTransferRequest Responce { get; set; }
        public bool IsAccepted { get; set; }
    }
}
