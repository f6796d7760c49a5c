/*
 * Backs the attachments window. The constructor fetches the logged-in account's persons with a
 * synchronous GET, sending the token, and blocks the constructing thread until the request
 * returns. A failed request, an empty body or JSON that does not parse all end as an empty list,
 * so UserList is never null after construction. Every property setter raises change notification
 * through Set.
 */
using System.Collections.Generic;
using DortaLia.Common;
using DortaLia.Common.Helper;
using DortaLia.Common.Model;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;

namespace DorneTor.ViewModel
{
    /// <summary>
    /// 附件窗口: the persons of the logged-in account and the chosen attachment options.
    /// </summary>
    public class AttachmentsViewModel : ViewModelBase
    {
        private List<LoginAccount> _UserList;
        private int _ComprehensiveVersion;
        private int _TrainingVersion;

        /// <summary>
        /// 当前帐号下的用户
        /// </summary>
        public List<LoginAccount> UserList { get { return _UserList; } set { Set("UserList", ref _UserList, value); } }

        /// <summary>
        /// These lists start empty; nothing in this class adds entries.
        /// </summary>
        public List<bool> ComprehensiveGroupItemList { get; } = new List<bool>();
        public List<bool> AssessmentGroupItemList { get; } = new List<bool>();
        public List<bool> TrainingGroupItemList { get; } = new List<bool>();

        /// <summary>
        /// 0 成人版，1 儿童版
        /// </summary>
        public int ComprehensiveVersion { get { return _ComprehensiveVersion; } set { Set("ComprehensiveVersion", ref _ComprehensiveVersion, value); } }
        public int TrainingVersion { get { return _TrainingVersion; } set { Set("TrainingVersion", ref _TrainingVersion, value); } }

        public AttachmentsViewModel()
        {
            // The token is appended directly, so the configured "userlist" address must end where
            // the token belongs.
            string json = WebHelper.Get(ApiUrlConfigHelper.GetApiUrlValue("userlist") + GloabInfo.Token);
            List<LoginAccount> users = null;
            try
            {
                // A JSON body of "null" also deserializes to null and ends as an empty list.
                users = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<List<LoginAccount>>(json);
            }
            catch (JsonException ex)
            {
                LogHelper.SaveLog("Function:AttachmentsViewModel;Exception:" + ex.ToString());
            }
            UserList = users ?? new List<LoginAccount>();
        }
    }
}
