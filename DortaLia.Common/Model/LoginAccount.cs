namespace DortaLia.Common.Model
{
    /// <summary>
    /// An account as the service returns it and as the local account records keep it. Two
    /// accounts are the same account when their login names are equal.
    /// </summary>
    public class LoginAccount
    {
        public int ID { get; set; }
        public string LoginName { get; set; }
        public string Password { get; set; }
        public string RealName { get; set; }
        public string Birthday { get; set; }
        public int RoleType { get; set; }
        public bool RememberPassword { get; set; }
        public bool AutoLogin { get; set; }
        public string AvatarPath { get; set; }
        public Balance Balance { get; set; }

        public override bool Equals(object obj)
        {
            return obj is LoginAccount other && other.LoginName == LoginName;
        }

        public override int GetHashCode()
        {
            return LoginName?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return LoginName;
        }
    }
}
