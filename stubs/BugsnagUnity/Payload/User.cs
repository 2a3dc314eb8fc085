// Stand-in for BugsnagUnity.Payload.User (Bugsnag error-reporting service for Unity).
namespace BugsnagUnity.Payload
{
    public class User
    {
        public string Id { get; }
        public string Email { get; }
        public string Name { get; }

        public User(string id, string email, string name)
        {
            Id = id;
            Email = email;
            Name = name;
        }
    }
}
