/*
 * Account balance, carried in LoginAccount.Balance.
 */
namespace DortaLia.Common.Model
{
    /// <summary>
    /// 帐户权益值
    /// </summary>
    public class Balance
    {
        public int Id { get; set; }
        public decimal YunCardPoints { get; set; }
    }
}
