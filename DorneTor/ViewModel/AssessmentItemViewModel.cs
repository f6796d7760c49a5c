/*
 * Drives one assessment entry in a list through downloading, installing and launching its package.
 * A single click command acts on CurState: a NotLoaded or NeedUpdate item starts an async
 * WebClient download into zipPath, an item in state 99 (downloading) cancels it, and any other
 * state runs Start. The WebClient completion handler removes the old install folder and extracts
 * the archive on a thread pool delegate. That delegate's callback records the server version
 * locally and marks the item Complete. OrginState is the state restored when a download is
 * cancelled or fails, and GloabInfo.CurDownNumber is a count shared with other items that caps
 * concurrent downloads.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DortaLia.Common;
using DortaLia.Common.Helper;
using DortaLia.Common.Model;
using DortaLia.Common.Unitil;
using DorneTor.Helper;
namespace DorneTor.ViewModel
{
    public class AssessmentItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Each item owns its own WebClient, so its progress and completion events belong to this
        /// item only; the constructor hooks them up once.
        /// </summary>
        private WebClient webClient = new WebClient();
        /// <summary>
        /// Cleared while the archive is being extracted so the button can't be clicked mid-install,
        /// and set back once extraction ends, whether it succeeded or failed.
        /// </summary>
        private bool _ButtonEnable = true;
        public bool ButtonEnable
        {
            get { return _ButtonEnable; }
            set { Set("ButtonEnable", ref _ButtonEnable, value); }
        }


        /// <summary>
        /// 本地版本
        /// </summary>
        private AssessmentVersion localVersion;


        /// <summary>
        /// 服务器版本
        /// </summary>
        private AssessmentVersion serverVersion;

        /// <summary>
        /// 授权标识符
        /// </summary>
        public DtoOutAssessment Item;

        /// <summary>
        /// State to fall back to when a download is cancelled or fails, or when extraction throws;
        /// ResumeToUpdateState sets it to NotLoaded.
        /// </summary>
        private int _OrginState;
        public int OrginState
        {
            get { return _OrginState; }
            set { Set("OrginState", ref _OrginState, value); }
        }

        private int _CurState;
        /// <summary>
        /// 状态 0:本地最新 1：待下载 2：待更新 99：已暂停
        /// </summary>
        public int CurState
        {
            get { return _CurState; }
            set
            {
                // The reset button is shown only for a Complete item, and any other state hides
                // it.
                if (value == (int)LoadState.Complete)
                    ResettingVisibility = Visibility.Visible;
                else
                    ResettingVisibility = Visibility.Collapsed;
                Set("CurState", ref _CurState, value);
            }
        }

        private double _DoubleBarValue;
        /// <summary>
        /// Download percent from 0 to 100, copied from the WebClient progress event.
        /// </summary>
        public double DoubleBarValue
        {
            get { return _DoubleBarValue; }
            set { Set("DoubleBarValue", ref _DoubleBarValue, value); }
        }

        /// <summary>
        /// 标题
        /// </summary>
        private string _ItemTitle;
        public string ItemTitle
        {
            get { return _ItemTitle; }
            set { Set("ItemTitle", ref _ItemTitle, value); }
        }


        /// <summary>
        /// 所属一级栏目名称
        /// </summary>
        private string _FirstLevelName;
        public string FirstLevelName
        {
            get { return _FirstLevelName; }
            set { Set("FirstLevelName", ref _FirstLevelName, value); }
        }

        /// <summary>
        /// 简介
        /// </summary>
        private string _ItemIntroduction;
        public string ItemIntroduction
        {
            get { return _ItemIntroduction; }
            set { Set("ItemIntroduction", ref _ItemIntroduction, value); }
        }

        /// <summary>
        /// 文件放置的本地文件夹
        /// </summary>
        private string _desFolder;
        public string desFolder
        {
            get { return _desFolder; }
            set { Set("desFolder", ref _desFolder, value); }
        }

        /// <summary>
        /// 下载到本地的文件
        /// </summary>
        private string _zipPath;
        /// <summary>
        /// The download writes to this path; the file is deleted after a cancellation and after
        /// extraction, whether extraction succeeded or not.
        /// </summary>
        public string zipPath
        {
            get { return _zipPath; }
            set { Set("zipPath", ref _zipPath, value); }
        }


        /// <summary>
        /// 提示信息
        /// </summary>
        private string _WarmInfoText;
        public string WarmInfoText
        {
            get { return _WarmInfoText; }
            set { Set("WarmInfoText", ref _WarmInfoText, value); }
        }

        /// <summary>
        /// 一般缩略图
        /// </summary>
        private BitmapImage _ThumbnaiImage;
        public BitmapImage ThumbnaiImage
        {
            get { return _ThumbnaiImage; }
            set
            {
                Set("ThumbnaiImage", ref _ThumbnaiImage, value);
            }
        }

        #region Visibility
        /// <summary>
        /// 要显示该状态的时候再显示, 不需要的时候就隐藏，这样会提高效率
        /// </summary>
        private Visibility _ItemSpecialVisibility = Visibility.Collapsed;
        public Visibility ItemSpecialVisibility
        {
            get { return _ItemSpecialVisibility; }
            set
            {
                Set("ItemSpecialVisibility", ref _ItemSpecialVisibility, value);
            }
        }

        private Visibility _ItemVisibility = Visibility.Visible;
        public Visibility ItemVisibility
        {
            get { return _ItemVisibility; }
            set
            {
                Set("ItemVisibility", ref _ItemVisibility, value);
            }
        }

        #region ExistVisibility

        private Visibility _ProgressBarVisibility = Visibility.Collapsed;
        /// <summary>
        /// 进度条可见性
        /// </summary>
        public Visibility ProgressBarVisibility
        {
            get { return _ProgressBarVisibility; }
            set
            {
                Set("ProgressBarVisibility", ref _ProgressBarVisibility, value);
            }
        }

        private Visibility _ResettingVisibility = Visibility.Collapsed;
        public Visibility ResettingVisibility
        {
            get { return _ResettingVisibility; }
            set
            {
                Set("ResettingVisibility", ref _ResettingVisibility, value);
            }
        }

        /// <summary>
        /// 是否存在
        /// </summary>
        private Visibility _WarmInfoVisibility = Visibility.Collapsed;
        public Visibility WarmInfoVisibility
        {
            get { return _WarmInfoVisibility; }
            set
            {
                Set("WarmInfoVisibility", ref _WarmInfoVisibility, value);
            }
        }
        #endregion
        #endregion

        public ICommand _UserButtonClickCommand;

        public ICommand UserButtonClickCommand
        {
            get
            {
                // Created lazily on first binding and reused afterwards; the setter lets a
                // different command replace it.
                if (_UserButtonClickCommand == null)
                {
                    _UserButtonClickCommand = new RelayCommand(UserButtonClickMethod);
                }
                return _UserButtonClickCommand;
            }
            set
            {
                Set("UserButtonClickCommand", ref _UserButtonClickCommand, value);
            }
        }

        public ICommand _ResettingCommand;
        public ICommand ResettingCommand
        {
            get
            {
                if (_ResettingCommand == null)
                {
                    _ResettingCommand = new RelayCommand(ResettingMethod);
                }
                return _ResettingCommand;
            }
            set
            {
                Set("ResettingCommand", ref _ResettingCommand, value);
            }
        }

        //构造函数
        public AssessmentItemViewModel(AssessmentVersion lv, AssessmentVersion sv)
        {
            localVersion = lv;
            serverVersion = sv;
            //关联事件
            webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
            // Wiring happens once per instance, so cancelling and restarting a download reuses the
            // same client and handlers.
            webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;
        }

        #region 功能接口
        /// <summary>
        /// 按钮点击时响应接口
        /// 待下载、待更新、已完成、已暂停时会调用
        /// </summary>
        private void UserButtonClickMethod()
        {
            try
            {
                //待下载、待更新
                if (this.CurState == (int)LoadState.NotLoaded || this.CurState == (int)LoadState.NeedUpdate)
                {
                    // The counter is shared by all items, and once it is above 2 a new download is
                    // refused; for example, with 3 active downloads the click only shows a
                    // message.
                    if (GloabInfo.CurDownNumber > 2 && this.CurState != (int)LoadState.Complete)
                    {
                        MessageBox.Show("同时下载任务数不能超过三个！");
                        return;
                    }
                    try
                    {
                        // If starting the download throws a WebException, the method returns
                        // before the counter or the state changes, so nothing is left counted.
                        webClient.DownloadFileAsync(new Uri(serverVersion.DownloadUrl), this.zipPath);
                    }
                    catch (WebException)
                    {
                        MessageBox.Show("该资源不存在！");
                        return;
                    }
                    // Incremented only after the download has started; the completed handler
                    // decrements it on every finish, including cancel and error.
                    GloabInfo.CurDownNumber++;

                    // 99 marks an active download here, so the next click on the same item takes
                    // the cancel branch below.
                    this.CurState = 99;
                    this.DoubleBarValue = 0;
                    this.WarmInfoVisibility = Visibility.Collapsed;
                    this.ProgressBarVisibility = Visibility.Visible;
                    return;
                }
                //已暂停
                if (this.CurState == 99)
                {
                    // CancelAsync makes the completed handler run with Cancelled set, which
                    // deletes the partial file and frees the download slot; the state is restored
                    // right away.
                    webClient.CancelAsync();
                    this.CurState = this.OrginState;
                    this.WarmInfoVisibility = Visibility.Collapsed;
                    this.ProgressBarVisibility = Visibility.Collapsed;
                    return;
                }

                //已完成
                Start();
            }
            catch (Exception)
            {
                // Any exception from the branches above, including one thrown by Start's token
                // check, ends here with a generic message.
                MessageBox.Show("程序异常，若无法使用请重新打开！");
            }
        }

        /// <summary>
        /// 启动评估程序
        /// </summary>
        private bool Start()
        {
            //检查Token
            string CheckTokenUrl = string.Format(ApiUrlConfigHelper.GetApiUrlValue("assessmenttoken"), GloabInfo.Token, this.Item.ID, "Assessment");
            // The URL template comes from configuration and is filled with the global token, the
            // item ID and a fixed category name.
            string jsonResult = WebHelper.Get(CheckTokenUrl);
            ModuleResult result = JsonConvert.DeserializeObject<ModuleResult>(jsonResult);
            // RCode 0 and 1 stop with a message; any other code falls through to launching the
            // program.
            if (result.RCode == 0)
            {
                System.Windows.MessageBox.Show("该评估项目不存在！");
                return false;
            }
            else if (result.RCode == 1)
            {
                System.Windows.MessageBox.Show("您的余额不足！");
                return false;
            }

            try
            {
                // The encrypted value embeds a timestamp down to the second, so it changes on each
                // launch; it becomes the first launch argument.
                string timestring = DateTime.Now.ToString("yyyy,MM,dd,HH,mm,ss");
                string tokenstr = InnerCryptHelper.Encrypt("tyg," + timestring + ",kfy", "YOUR_ENCRYPTION_KEY");
                Process process = new Process();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                // Start.exe is expected under desFolder\Uid, and that same folder is used as the
                // working directory.
                process.StartInfo.FileName = this.desFolder + "\\" + this.Item.Uid + "\\Start.exe";
                process.StartInfo.LoadUserProfile = true;
                process.StartInfo.WorkingDirectory = this.desFolder + "\\" + this.Item.Uid;
                // Four values joined by hyphens: encrypted timestamp, user ID, item ID and session
                // token.
                process.StartInfo.Arguments = string.Format("{0}-{1}-{2}-{3}", tokenstr, GloabInfo.userInfo.ID, this.Item.ID, GloabInfo.Token);
                process.Start();

                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                // A failed launch is treated as a missing install: the item goes back to NotLoaded
                // and the cleared version is saved, so the user can download again.
                ResumeToUpdateState();
                MessageBox.Show("该评估软件不存在，点击确定重新下载！");
                return false;
            }
        }

        /// <summary>
        /// 重置下载任务
        /// </summary>
        private void ResettingMethod()
        {
            MessageBoxResult result;
            // Yes/No dialog; only Yes resets the item, and No leaves everything unchanged.
            result = MessageBox.Show("(1)点击重置, 原下载内容将被删除, 重置后需手动重新下载\n\n(2)重置下载前, 请先关闭杀毒软件和安全软件", "重置说明", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
                this.ResumeToUpdateState();
        }

        /// <summary>
        /// 恢复为更新状态
        /// </summary>
        private void ResumeToUpdateState()
        {
            // Setting the recorded version to "0" and saving it clears what is stored locally for
            // this item, and both states return to NotLoaded.
            localVersion.VersionNumber = "0";
            OrginState = (int)LoadState.NotLoaded;
            CurState = (int)LoadState.NotLoaded;
            WarmInfoVisibility = Visibility.Collapsed;
            ProgressBarVisibility = Visibility.Collapsed;

            //使得改变保存到本地
            RecordHelper.SaveAssessmentLocalVersion(localVersion);
        }
        #endregion

        #region 事件

        #region 下载进度改变事件
        void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage is already an integer percent, so it maps straight onto the
            // progress bar.
            this.DoubleBarValue = e.ProgressPercentage;
        }
        #endregion

        #region 下载完成调用
        //下载完成调用事件
        void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Runs for every finished download, so the shared slot is released before any branch
            // is taken.
            GloabInfo.CurDownNumber--;
            if (e.Cancelled)
            {
                // A cancelled download leaves a partial file; the click handler has already
                // restored the state.
                File.Delete(this.zipPath);
            }
            else if (e.Error is WebException)
            {
                MessageBox.Show("您当前的网络不佳，请稍后再试！");
                // The item returns to the state it had before the download started, and the
                // progress bar is hidden.
                this.CurState = OrginState;
                this.ProgressBarVisibility = Visibility.Collapsed;
                return;
            }
            else
            {
                // Extraction starts here: the button is disabled and the hint text is shown until
                // UncompressFileFinished runs.
                this.ButtonEnable = false;
                this.ResettingVisibility = Visibility.Collapsed;
                this.ProgressBarVisibility = Visibility.Collapsed;
                this.WarmInfoVisibility = Visibility.Visible;
                this.WarmInfoText = "正在安装";
                // Removes any previous install of this package so files from the old version don't
                // mix with the new archive.
                if (Directory.Exists(Path.Combine(desFolder, serverVersion.UID)))
                {
                    Directory.Delete(Path.Combine(desFolder, serverVersion.UID),true);
                }
                FileHelper.DelegateUncompressFile uncode = new FileHelper.DelegateUncompressFile(FileHelper.UncompressFile);
                // BeginInvoke runs the extraction on a thread pool thread; passing the delegate as
                // state lets the callback call EndInvoke on it.
                uncode.BeginInvoke(this.desFolder, this.zipPath, true, UncompressFileFinished, uncode);
            }
        }

        #endregion
        /// <summary>
        /// 解压完成，需要做的处理
        /// </summary>
        /// <param name="ar"></param>
        private void UncompressFileFinished(IAsyncResult ar)
        {
            // The archive is deleted before EndInvoke, so it is removed whether extraction
            // succeeded or threw.
            File.Delete(this.zipPath);
            // EndInvoke rethrows any exception from UncompressFile, which is how a failed
            // extraction is detected.
            try
            {
                ((FileHelper.DelegateUncompressFile)ar.AsyncState).EndInvoke(ar);
            }
            catch (Exception ex)
            {
                // On failure the error is logged, and the item returns to its original state with
                // the button enabled again.
                LogHelper.SaveLog("Function:UncompressFileFinished;Exception:" + ex.ToString());
                MessageBox.Show("安装失败，请稍后再试！");
                this.CurState = OrginState;
                this.ButtonEnable = true;
                this.WarmInfoVisibility = Visibility.Collapsed;
                return;
            }
            // Only on success does the server version become the local one and get written to the
            // local record, so a failed install keeps the old record.
            this.localVersion = this.serverVersion;
            //同步版本档案
            RecordHelper.SaveAssessmentLocalVersion(this.serverVersion);

            // Complete also shows the reset button through the CurState setter, and the next click
            // launches the program.
            this.CurState = (int)LoadState.Complete;
            this.ButtonEnable = true;
            this.WarmInfoVisibility = Visibility.Collapsed;
            this.ProgressBarVisibility = Visibility.Collapsed;
        }
        #endregion
    }
}
