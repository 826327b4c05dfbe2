/*
 * Holds one collaborator's id, name, email and role as strings. Anyone can read them, but the
 * setters are protected, so only a subclass can fill them in, and a plain instance keeps all four
 * null.
 */
namespace CloudClient.Model
{
    public class Collaborator
    {
        private string id;
        private string name;
        private string email;
        private string role;

        public string Id
        {
            get { return id; }
            protected set { id = value; }
        }

        public string Name
        {
            get { return name; }
            protected set { name = value; }
        }

        public string Email
        {
            get { return email; }
            protected set { email = value; }
        }

        public string Role
        {
            get { return role; }
            protected set { role = value; }
        }
    }
}
