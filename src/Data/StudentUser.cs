/*
 * Holds a user's names, email, username, password, newsletter and terms flags, district id and a
 * user type kept as free text. It does no checks of its own.
 */
namespace jalbeLia.Data.Models
{
    public class StudentUser
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool ReceiveNewsletter { get; set; }
        public bool AcceptedTerms { get; set; }
        public int DistrictId { get; set; }
        public string UserType { get; set; }
    }
}
