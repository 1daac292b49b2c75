/*
 * Transfer between two employees with each side's name and ID; TransfersController matches
 * InitiatedById and TransferWithId against Employee.ID.
 */
namespace Mutual_Transfer_Project.Models
{
    public class Transfer
    {
        public int ID { get; set; }
        public string TransferWith { get; set; }
        public int TransferWithId { get; set; }
        public string InitiatedBy { get; set; }
        public int InitiatedById { get; set; }
        public DateTime Date { get; set; }
    }
}
