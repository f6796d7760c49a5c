/*
 * Shows one course in a list and takes it from not downloaded, through downloading and updating,
 * to launched. InitMe sets the starting state by comparing the local and latest version numbers.
 * The click command starts a download, stops one, or opens the installed course, depending on
 * CurState. A download runs in steps: GetUpdateUrls runs on a pool thread and fills _UpdateUrls,
 * then DCallback builds a CourseDownloadFile, and UpdateProgress finishes the job. CurState,
 * _IsExecuting, _UpdateUrls and the shared GloabInfo.CurDownNumber counter pass the state between
 * these steps.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using DortaLia.Common;
using DortaLia.Common.Unitil;
using DorneTor.Helper;
using DorneTor.OssDownload;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DortaLia.Common.Model;
using DorneTor.GALVERAService;
using DortaLia.Common.Helper;


namespace DorneTor.ViewModel
{
    public class CourseItemViewModel : ViewModelBase
    {
        //委托
        private delegate void DGetUpdateUrls();

        //下载类
        private CourseDownloadFile _DownloadFile;
        //统一更新资源
        private List<string> _UpdateUrls;

        //当前进度状态
        public int CurState { get { return _CurState; } set { Set("CurState", ref _CurState, value); } }

        //课程信息
        public DtoOutCourse item;
        /// <summary>
        /// sv can be null. InitMe replaces a null lv with an empty version carrying the course ID,
        /// because the reset, launch-failure and download steps write fields on lv and save it.
        /// </summary>
        private CourseVersion sv; //当前最新版本信息
        private CourseVersion lv;//当前本地版本信息

        //课程下载服务接口
        private TigerCourseServiceSoapClient kfyService = new TigerCourseServiceSoapClient();

        //是否正在执行点击操作
        private bool _IsExecuting = false;

        #region 展示转态绑定
        /// <summary>
        /// Holds a LoadState value cast to int, and UpdateUI switches on it.
        /// </summary>
        private int _CurState;
        private double _DoubleBarValue;
        private string _SpeedStr;
        private string _ItemTitle;
        private string _ItemIntroduction;
        private BitmapImage _ThumbnaiImage;

        /// <summary>
        /// Percent from 0 to 100, set by UpdateProgress.
        /// </summary>
        public double DoubleBarValue { get { return _DoubleBarValue; } set { Set("DoubleBarValue", ref _DoubleBarValue, value); } }
        public string SpeedStr { get { return _SpeedStr; } set { Set("SpeedStr", ref _SpeedStr, value); } }
        public string ItemTitle { get { return _ItemTitle; } set { Set("ItemTitle", ref _ItemTitle, value); } }
        public string ItemIntroduction { get { return _ItemIntroduction; } set { Set("ItemIntroduction", ref _ItemIntroduction, value); } }
        public BitmapImage ThumbnaiImage { get { return _ThumbnaiImage; } set { Set("ThumbnaiImage", ref _ThumbnaiImage, value); } }
        #endregion

        #region 按钮影藏绑定
        /// <summary>
        /// Before any state is applied, the item shows and the progress bar, warning and reset
        /// button stay hidden.
        /// </summary>
        private Visibility _ItemVisibility = Visibility.Visible;
        private Visibility _ProgressBarVisibility = Visibility.Collapsed;
        private Visibility _WarmInfoVisibility = Visibility.Collapsed;
        private Visibility _ResettingVisibility = Visibility.Collapsed;

        public Visibility ItemVisibility { get { return _ItemVisibility; } set { Set("ItemVisibility", ref _ItemVisibility, value); } }
        public Visibility ProgressBarVisibility { get { return _ProgressBarVisibility; } set { Set("ProgressBarVisibility", ref _ProgressBarVisibility, value); } }
        public Visibility WarmInfoVisibility { get { return _WarmInfoVisibility; } set { Set("WarmInfoVisibility", ref _WarmInfoVisibility, value); } }
        public Visibility ResettingVisibility { get { return _ResettingVisibility; } set { Set("ResettingVisibility", ref _ResettingVisibility, value); } }
        #endregion

        //用户按钮点击事件绑定
        public ICommand _UserButtonClickCommand;
        public ICommand UserButtonClickCommand
        {
            // Creates the RelayCommand on the first get and reuses it after that.
            get { if (_UserButtonClickCommand == null) _UserButtonClickCommand = new RelayCommand(UserButtonClickMethod); return _UserButtonClickCommand; }
            set { Set("UserButtonClickCommand", ref _UserButtonClickCommand, value); }
        }

        //重置绑定
        public ICommand _ResettingCommand;
        public ICommand ResettingCommand
        {
            get { if (_ResettingCommand == null) _ResettingCommand = new RelayCommand(ResettingMethod); return _ResettingCommand; }
            set { Set("ResettingCommand", ref _ResettingCommand, value); }
        }


        /// <summary>
        /// 初始化
        /// </summary>
        public CourseItemViewModel(DtoOutCourse _item, CourseVersion _sv, CourseVersion _lv)
        {
            this.item = _item;
            this.sv = _sv;
            this.lv = _lv;

            InitMe();
        }

        private void InitMe()
        {
            try
            {
                // If loading the thumbnail fails, the error is swallowed and ThumbnaiImage stays
                // null.
                ThumbnaiImage = RecordHelper.GetCourseThumbnailBitmapImage(this.item);
            }
            catch { }

            //转态初始化
            if (this.lv == null || this.sv == null)
            {
                // If either version is missing, the course counts as not downloaded.
                CurState = (int)LoadState.NotLoaded;
            }
            else if (this.lv.VersionNumber == this.sv.VersionNumber)
            {
                // Version numbers are compared as strings. For example, local "5" and latest "5"
                // gives Complete.
                CurState = (int)LoadState.Complete;
            }
            else
            {
                // For example, local "4" and latest "5" gives NeedUpdate.
                CurState = (int)LoadState.NeedUpdate;
            }

            // Runs after the state is chosen, so a missing local version still gives NotLoaded.
            if (this.lv == null) this.lv = new CourseVersion { ID = this.item.ID };

            ItemTitle = item.Name;
            ItemIntroduction = item.Introduction;

            //根据不同转态更新页面
            UpdateUI();
        }

        private void UpdateUI()
        {
            // Loading only shows the progress bar and leaves the reset button as it was.
            switch (CurState)
            {
                case (int)LoadState.Complete:
                    {
                        ProgressBarVisibility = Visibility.Collapsed;
                        ResettingVisibility = Visibility.Visible;
                        break;
                    }
                case (int)LoadState.Loading:
                    {
                        ProgressBarVisibility = Visibility.Visible;
                        break;
                    }
                default:
                    {
                        ProgressBarVisibility = Visibility.Collapsed;
                        ResettingVisibility = Visibility.Collapsed;
                        break;
                    }
            }
        }

        #region 用户按钮事件
        public void UserButtonClickMethod()
        {
            try
            {
                //同意件下载量限制
                if (_IsExecuting) return;
                // CurDownNumber is shared by every item. With three downloads counted, a fourth is
                // refused. Complete is exempt because opening a course downloads nothing.
                if (GloabInfo.CurDownNumber > 2 && CurState != (int)LoadState.Complete)
                {
                    MessageBox.Show("同时下载任务数不能超过三个！");
                    return;
                }

                //获取资源路径，准备更新
                else if (CurState == (int)LoadState.NotLoaded || CurState == (int)LoadState.NeedUpdate || CurState == (int)LoadState.Retry)
                {
                    // The slot is taken before the background call. DCallback gives it back when
                    // nothing is downloaded, and UpdateProgress gives it back when the last file
                    // finishes.
                    GloabInfo.CurDownNumber++;
                    DGetUpdateUrls m = GetUpdateUrls;
                    // BeginInvoke runs GetUpdateUrls on a pool thread. The delegate itself is
                    // passed as the state so DCallback can call EndInvoke on it.
                    m.BeginInvoke(DCallback, m);
                }
                else if (CurState == (int)LoadState.Loading)
                {
                    // After Stop, Start in DCallback returns false, so no version is saved for the
                    // stopped download.
                    _DownloadFile.Stop();
                    GloabInfo.CurDownNumber--;
                    CurState = (int)LoadState.NotLoaded;
                    UpdateUI();
                }
                else if (CurState == (int)LoadState.Retry)
                {
                    GloabInfo.CurDownNumber++;
                    DGetUpdateUrls m = GetUpdateUrls;
                    m.BeginInvoke(DCallback, m);
                }
                else if (CurState == (int)LoadState.Complete)
                {
                    // Asks the service for authorization first, and launches only on a true
                    // result.
                    if (!this.AccountCheck(true))
                    {
                        return;
                    }

                    //开始出操作
                    try
                    {
                        //token　时间
                        string timeStr = DateTime.Now.ToString("yyyy,MM,dd,HH,mm,ss");
                        // The token wraps the current local time, given to the second, between
                        // fixed words.
                        string tokenstr = InnerCryptHelper.Encrypt("tyg," + timeStr + ",kfy", "CRYPT_KEY_PLACEHOLDER");
                        // The folder is the part of YunBrowserName before its first underscore,
                        // then the course ID as a subfolder. For example, "ab_cd" with ID 12 gives
                        // "ab\12".
                        string curUrl = Path.Combine(item.YunBrowserName.Split('_')[0], item.ID.ToString());

                        Process p = new Process();
                        p.StartInfo.UseShellExecute = false;
                        p.StartInfo.CreateNoWindow = true;

                        p.StartInfo.FileName = Path.Combine(GloabInfo.CurSetting.CourseDownloadPath, curUrl, "Start.exe");
                        p.StartInfo.LoadUserProfile = true;
                        p.StartInfo.WorkingDirectory = GloabInfo.CurSetting.CourseDownloadPath + "\\" + curUrl;
                        // The token, session token, course ID and client type are joined with
                        // hyphens into one argument.
                        p.StartInfo.Arguments = string.Format("{0}-{1}-{2}-{3}", tokenstr, GloabInfo.Token, item.ID, (int)ApiUrlConfigHelper.clientType);

                        p.Start();
                    }
                    catch
                    {
                        // If the launch fails, the local version is set to "0" and saved, so the
                        // next click takes the NotLoaded path and fetches everything again.
                        MessageBox.Show("该课件发生错误，请更新后重新打开！");
                        CurState = (int)LoadState.NotLoaded;
                        UpdateUI();
                        lv.VersionNumber = "0";
                        RecordHelper.SaveCourseLocalVersion(lv);
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("程序异常，若无法使用请重新打开！");
            }
        } 
        #endregion

        #region 重置管理
        /// <summary>
        /// 课件重置
        /// </summary>
        public void ResettingMethod()
        {
            // Only Yes resets. Any other answer leaves the state and the saved version unchanged.
            MessageBoxResult result = MessageBox.Show("(1)点击重置,原下载内容将被删除,重置后需手动重新下载\n\n(2)重置下载前,请先关闭杀毒软件和安全软件", "重置说明", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                CurState = (int)LoadState.NotLoaded;
                UpdateUI();
                // Version "0" makes the next GetUpdateUrls request URLs as if nothing is
                // installed.
                lv.VersionNumber = "0";
                RecordHelper.SaveCourseLocalVersion(lv);
            }
        }
        #endregion

        #region 余额相关
        /// <summary>
        /// 课件下载授权
        /// </summary>
        private bool AccountCheck(bool isQuery)
        {
            // The service answers with a status string, and each branch below handles one form of
            // it.
            string result = kfyService.GetCourseInfo("APP_ID_PLACEHOLDER", GloabInfo.userInfo.ID, this.item.ID, isQuery, GloabInfo.userInfo.RoleType);
            if (result == "SUCCESS")
            {
                return true;
            }
            else if (result == "FAIL_INSUFFICIENT")
            {
                MessageBox.Show("对不起，您的余额不足！");
                return false;
            }
            else if (result.StartsWith("SUCCESS-"))
            {
                // Takes the text between the first and second hyphen. For example,
                // "SUCCESS-confirm text" gives "confirm text".
                string msg = result.Split('-')[1];
                // On Yes, the method calls itself with isQuery false. Its result becomes the
                // answer, so the second reply can again be a prompt, a failure or a success.
                MessageBoxResult isOK = MessageBox.Show(msg, "", MessageBoxButton.YesNo);
                if (isOK != MessageBoxResult.Yes)
                    return false;
                else
                    return AccountCheck(false);
            }
            else
            {
                // Any status not matched above is reported as a network problem.
                MessageBox.Show("您的网络不佳，请稍候再试！！");
                return false;
            }
        }

        /// <summary>
        /// 字符串换行
        /// </summary>
        /// <param name="str">要换行的字符串</param>
        /// <param name="rownum">每行最大字符数</param>
        /// <returns></returns>
        private string NewlineString(string str, int rownum)
        {
            // Splits str into pieces of rownum characters, each followed by a newline. For
            // example, "abcdefg" with 3 gives "abc", "def", "g", each on its own line. An empty
            // str gives an empty result.
            string result = string.Empty;
            int len = str.Length;
            for (int i = 0; i < len; i += rownum)
            {
                string row = i + rownum < len ? str.Substring(i, rownum) : str.Substring(i);
                result += row + Environment.NewLine;
            }
            return result;
        } 
        #endregion

        private void GetUpdateUrls()
        {
            // Blocks more clicks on this item until DCallback clears the flag.
            _IsExecuting = true;
            // Cleared first, so a failed request leaves null and DCallback can tell failure apart
            // from an empty list.
            _UpdateUrls = null;
            // With no local version, all resources are requested from version "0".
            string curVersion = (lv != null && lv.VersionNumber != null) ? lv.VersionNumber : "0";
            string result = WebHelper.Get(string.Format(ApiUrlConfigHelper.GetApiUrlValue("coursegetlatesturls"), this.item.ID, curVersion));

            // A null reply leaves _UpdateUrls null, which DCallback turns into Retry.
            if (result == null)
            {
                MessageBox.Show("对不起，您的网络连接不畅通，请稍后重试！");
            }
            else
            {
                _UpdateUrls = JsonConvert.DeserializeObject<List<string>>(result);
            }
        }

        /// <summary>
        /// 获取资源下载地址后执行的方法
        /// </summary>
        /// <param name="ar"></param>
        private void DCallback(IAsyncResult ar)
        {
            // EndInvoke rethrows any exception from GetUpdateUrls. It is only logged, and the null
            // or empty check below decides what happens next.
            try { ((DGetUpdateUrls)ar.AsyncState).EndInvoke(ar); }
            catch (Exception ex) { LogHelper.SaveLog("Function:GetUpdateUrls;Exception:" + ex.ToString()); }

            //获取失败时可重试，无需更新时就绪
            if (_UpdateUrls == null || _UpdateUrls.Count == 0)
            {
                _IsExecuting = false;
                // A null list means the request failed, so the item shows Retry. An empty list
                // means there is nothing to update, so it shows Complete. Both give back the
                // download slot.
                CurState = _UpdateUrls == null ? (int)LoadState.Retry : (int)LoadState.Complete;
                GloabInfo.CurDownNumber--;
                UpdateUI();
                return;
            }

            //获取配置文件路径
            string configPath = Path.Combine(GloabInfo.CurSetting.CourseDownloadPath, item.YunBrowserName.Split('_')[0] + item.ID.ToString() + ".config");

            //生成资源下载类
            _DownloadFile = new CourseDownloadFile(item.YunBrowserName.Split('_')[0] + item.ID.ToString(), configPath, _UpdateUrls, UpdateProgress);

            //更新页面转态
            CurState = (int)LoadState.Loading;
            // State becomes Loading before Start is called, because Start returns only when the
            // download ends or is stopped.
            UpdateUI();

            //开始更新
            bool updateResult = _DownloadFile.Start();
            // On false the version is not saved, and CurState stays as the stop branch set it.
            if (!updateResult) { _IsExecuting = false; return; }  //如果停止下载不保存文件

            // Records the target version next to the local version before saving.
            lv.TargetVersionNumber = sv.VersionNumber;
            //SaveCourseLocalVersion
            RecordHelper.SaveCourseLocalVersion(lv);

            //恢复就绪状态
            _IsExecuting = false;
        }

        private void UpdateProgress(int finishNum, int totalNum)
        {
            // Integer percent. For example, 7 of 20 files gives 700 / 20 = 35.
            int speedpercent = 100 * finishNum / totalNum;

            DoubleBarValue = speedpercent;                                  //显示进度
            // Only the last file completes the task: it gives back the slot, saves the version and
            // removes the config file.
            if (finishNum == totalNum)
            {
                GloabInfo.CurDownNumber--;
                CurState = (int)LoadState.Complete;//任务全部完成结束

                UpdateUI();
                // lv now points to the same object as sv, so later resets write "0" into that
                // shared object.
                lv = sv;//保存当前父进程版本

                //SaveCourseLocalVersion
                RecordHelper.SaveCourseLocalVersion(lv);

                //删除复职文件
                string tempPath = Path.Combine(GloabInfo.CurSetting.CourseDownloadPath, item.YunBrowserName.Split('_')[0] + item.ID.ToString() + ".config");
                // The per-course .config file from the download is deleted once the download
                // completes. A failed delete is ignored.
                if (File.Exists(tempPath))
                {
                    try { File.Delete(tempPath); }
                    catch { }
                }
            }
        }
    }
}
