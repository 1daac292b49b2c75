/*
 * Message between two employees: SenderId and RecieverId both hold Employee IDs, the timestamp is
 * stored as a string, and IsRead is a flag.
 */
namespace Mutual_Transfer_Project.Models
{
    public class Message
    {
        public int ID { get; set; }
        public int SenderId { get; set; }
        public Employee Sender { get; set; }
        public int RecieverId { get; set; }
        public Employee Reciever { get; set; }
        public string Text { get; set; }
        public string DateTime { get; set; }
        public bool IsRead { get; set; }
    }
}
