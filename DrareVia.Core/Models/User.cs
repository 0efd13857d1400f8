/*
 * Holds a user's optional numeric Id, email, first name and last name.
 */
namespace DrareVia.Core.Models
{
    public class User
    {
        public long? Id { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }
    }
}
