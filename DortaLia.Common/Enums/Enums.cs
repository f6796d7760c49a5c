/*
 * Enumerations shared by the client. The role types fix their numbers; the other enums number
 * their members from 0.
 */
namespace DortaLia.Common.Enums
{
    public enum LoginState
    {
        LoginNull,
        HasLogged,
        Logging,
        NetWorkError,
        LoginError,
        InvalidRole,
        LoginSuccess,
    }

    /// <summary>
    /// Values of LoginAccount.RoleType; ENUM_ROLETYPE names the same numbers.
    /// </summary>
    public enum RoleType
    {
        Doctor = 1,
        DataInputor = 3,
    }

    public enum ENUM_ROLETYPE
    {
        /// <summary>
        /// Defined from RoleType so the two stay equal: Doctor is 1 and DataInputor is 3. The
        /// number 2 has no name in either.
        /// </summary>
        Doctor = RoleType.Doctor,
        DataInputor = RoleType.DataInputor,
    }

    public enum PageState
    {
        Operate_Ste,
    }

    public enum RehabItemType
    {
        Training,
        Homework,
    }
}
