/*
 * Carries a request identifier for the error page to display.
 */
namespace Mutual_Transfer_Project.Models
{
    public class ErrorViewModel
    {
        public string RequestId { get; set; }
    }
}
