/*
 * Backs one rehabilitation item card in a WPF list. It tracks a training package and an optional
 * homework package, each moving through LoadState values kept as ints. The constructors pick
 * FirstTime, Ready or Update by comparing local and server version numbers, and the button command
 * drives later transitions through BtnStartTraining_Click or BtnStartHomework_Click. Those
 * handlers raise AddToDownloadList and RemoveFromDownloadList so an outside queue can call
 * StartToDownload. That call moves the package to Preparing, fetches update URLs on a pool thread
 * and hands them to RehabDownloadFile, whose progress callbacks mark the package Ready and save
 * its version. Ready packages launch as an external process, and UpdateUI maps a state to
 * progress-bar and reset-button visibility.
 */
using GalaSoft.MvvmLight;
using DorneTor.Helper;
using DorneTor.OssDownload;
using DortaLia.Common;
using DortaLia.Common.Enums;
using DortaLia.Common.Helper;
using DortaLia.Common.Model;
using DortaLia.Common.Unitil;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace DorneTor.ViewModel
{
    public class RehabilitationItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Training package record. Both constructors assign it, and InitMe reads its thumbnail,
        /// Name and Introduction, so a null record throws during construction.
        /// </summary>
        public DtoRehabilitation ItemTraining;
        /// <summary>
        /// Homework package record. Only the first constructor can set it; the homework state
        /// fields are initialised only when it is non-null.
        /// </summary>
        public DtoRehabilitation ItemHomework;
        /// <summary>
        /// Local versions are what gets saved through RecordHelper, and server versions are the
        /// download targets. When no local version exists but a server one does, the constructors
        /// create an empty local record carrying the server ID, so later saves have a record to
        /// write.
        /// </summary>
        private RehabilitationVersion localVersionTraining, serverVersionTraining, localVersionHomework, serverVersionHomework;

        /// <summary>
        /// URL lists returned by the update query. Null means the query failed, and the matching
        /// callback then resets the state.
        /// </summary>
        private List<string> _UpdateUrlsTraining, _UpdateUrlsHomework;
        /// <summary>
        /// The Cur fields hold the current LoadState as int. The Pre fields keep the state chosen
        /// at construction, so cancelling a queued download can return to it.
        /// </summary>
        private int _CurStateTraining = 0, _PreStateTraining = 0, _CurStateHomework = 0, _PreStateHomework = 0, _NumberPrescriptions = 0;
        private double _DoubleBarValue;
        private string _ItemTitle, _SpeedStr, _ItemIntroduction;
        private BitmapImage _ThumbnaiImage;
        /// <summary>
        /// Downloader for each package. It is created only after the URL query succeeds, and the
        /// click handlers call Stop on it while the state is Updating.
        /// </summary>
        private RehabDownloadFile _DownloadFileTraining = null;
        private RehabDownloadFile _DownloadFileHomework = null;
        /// <summary>
        /// Set while the URL query and download start run. The click handlers return at once while
        /// it is set, so repeated clicks are ignored.
        /// </summary>
        private bool _IsExecutingTraining = false;
        private bool _IsExecutingHomework = false;
        private bool _showMain = false;
        /// <summary>
        /// True puts the card in training mode: only training is shown, the button drives the
        /// training package, and the launcher is Start.exe. False drives the homework package
        /// instead.
        /// </summary>
        private bool _isExItemViewModel = false;

        public int CurStateTraining
        {
            get { return this._CurStateTraining; }
            set
            {
                this.Set("CurStateTraining", ref _CurStateTraining, value);
            }
        }

        public int PreStateTraining
        {
            get { return this._PreStateTraining; }
            set
            {
                this.Set("PreStateTraining", ref _PreStateTraining, value);
            }
        }
        public int CurStateHomework
        {
            get { return this._CurStateHomework; }
            set
            {
                this.Set("CurStateHomework", ref _CurStateHomework, value);
            }
        }

        public int PreStateHomework
        {
            get { return this._PreStateHomework; }
            set
            {
                this.Set("PreStateHomework", ref _PreStateHomework, value);
            }
        }

        public int NumberPrescriptions
        {
            get { return this._NumberPrescriptions; }
            set
            {
                this.Set("NumberPrescriptions", ref _NumberPrescriptions, value);
            }
        }

        /// <summary>
        /// Download percentage from 0 to 100. The progress callbacks cast it to int, so it only
        /// takes whole values.
        /// </summary>
        public double DoubleBarValue
        {
            get { return this._DoubleBarValue; }
            set
            {
                this.Set("DoubleBarValue", ref _DoubleBarValue, value);
            }
        }
        public string ItemTitle
        {
            get { return this._ItemTitle; }
            set
            {
                this.Set("ItemTitle", ref _ItemTitle, value);
            }
        }

        /// <summary>
        /// Text from GetSpeedString, such as "500 K/s" or "2.00 M/s".
        /// </summary>
        public string SpeedStr
        {
            get { return this._SpeedStr; }
            set
            {
                this.Set("SpeedStr", ref _SpeedStr, value);
            }
        }

        /// <summary>
        /// The introduction text up to its first '#', with a prefix; InitMe sets it.
        /// </summary>
        public string ItemIntroduction
        {
            get { return this._ItemIntroduction; }
            set
            {
                this.Set("ItemIntroduction", ref _ItemIntroduction, value);
            }
        }

        public BitmapImage ThumbnaiImage
        {
            get { return this._ThumbnaiImage; }
            set
            {
                this.Set("ThumbnaiImage", ref _ThumbnaiImage, value);
            }
        }

        private Visibility _ItemVisibility = Visibility.Visible;
        public Visibility ItemVisibility
        {
            get { return this._ItemVisibility; }
            set
            {
                this.Set("ItemVisibility", ref _ItemVisibility, value);
            }
        }

        private Visibility _TrainingVisible = Visibility.Visible;
        public Visibility TrainingVisible
        {
            get { return this._TrainingVisible; }
            set
            {
                this.Set("TrainingVisible", ref _TrainingVisible, value);
            }
        }

        private Visibility _HomeworkVisible = Visibility.Visible;
        public Visibility HomeworkVisible
        {
            get { return this._HomeworkVisible; }
            set
            {
                this.Set("HomeworkVisible", ref _HomeworkVisible, value);
            }
        }

        /// <summary>
        /// One bar and one reset button are shared by both packages, so they reflect whichever
        /// package UpdateUI refreshed last.
        /// </summary>
        private Visibility _ProgressBarVisibility = Visibility.Collapsed;
        public Visibility ProgressBarVisibility
        {
            get { return this._ProgressBarVisibility; }
            set
            {
                this.Set("ProgressBarVisibility", ref _ProgressBarVisibility, value);
            }
        }

        private Visibility _ResettingVisibility = Visibility.Collapsed;
        public Visibility ResettingVisibility
        {
            get { return this._ResettingVisibility; }
            set
            {
                this.Set("ResettingVisibility", ref _ResettingVisibility, value);
            }
        }

        /// <summary>
        /// Shown only in homework mode for users whose role is not Doctor.
        /// </summary>
        private Visibility _NumberPrescriptionsVisibility = Visibility.Collapsed;
        public Visibility NumberPrescriptionsVisibility
        {
            get { return this._NumberPrescriptionsVisibility; }
            set
            {
                this.Set("NumberPrescriptionsVisibility", ref _NumberPrescriptionsVisibility, value);
            }
        }

        /// <summary>
        /// Shared by all instances and incremented before each prescription query. Because it
        /// starts at 3, the first card waits 40 ms, the next 50 ms, and so on, which staggers their
        /// requests.
        /// </summary>
        static int GIndex = 3;

        public ICommand _UserButtonClickCommand;
        /// <summary>
        /// The command is created on first read. The setter replaces it and raises a change
        /// notification.
        /// </summary>
        public ICommand UserButtonClickCommand
        {
            get
            {
                if (_UserButtonClickCommand == null)
                    _UserButtonClickCommand = new GalaSoft.MvvmLight.Command.RelayCommand(UserButtonClickMethod);
                return _UserButtonClickCommand;
            }
            set
            {
                this.Set("UserButtonClickCommand", ref _UserButtonClickCommand, value);
            }
        }

        public ICommand _ResettingCommand;
        public ICommand ResettingCommand
        {
            get
            {
                if (_ResettingCommand == null)
                    _ResettingCommand = new GalaSoft.MvvmLight.Command.RelayCommand(ResettingMethod);
                return _ResettingCommand;
            }
            set
            {
                this.Set("ResettingCommand", ref _ResettingCommand, value);
            }
        }

        /// <summary>
        /// The homework arguments are optional. The training-mode flag stays false here, so this
        /// constructor builds a homework-mode card and ends with UpdateUI(false).
        /// </summary>
        public RehabilitationItemViewModel(DtoRehabilitation _Item, RehabilitationVersion _serverVersion, RehabilitationVersion _localVersion, DtoRehabilitation _ItemHk = null, RehabilitationVersion _serverVersionHk = null, RehabilitationVersion _localVersionHk = null)
        {
            ItemTraining = _Item;
            localVersionTraining = _localVersion;
            serverVersionTraining = _serverVersion;

            ItemHomework = _ItemHk;
            localVersionHomework = _localVersionHk;
            serverVersionHomework = _serverVersionHk;

            // Examples: no local version gives FirstTime; local "3" with server "3" gives Ready;
            // local "2" with server "3" gives Update. A non-null local version needs a non-null
            // server version, because its VersionNumber is read.
            if (localVersionTraining == null)
                CurStateTraining = (int)LoadState.FirstTime;
            else
            {
                if (localVersionTraining.VersionNumber == serverVersionTraining.VersionNumber)
                    CurStateTraining = (int)LoadState.Ready;
                else
                    CurStateTraining = (int)LoadState.Update;
            }
            PreStateTraining = CurStateTraining;
            // The placeholder takes only the server ID; its VersionNumber stays unset, so the
            // update query sends "0" for it.
            if (localVersionTraining == null && serverVersionTraining != null)
                localVersionTraining = new RehabilitationVersion() { ID = serverVersionTraining.ID };

            if (ItemHomework != null)
            {
                if (localVersionHomework == null)
                    CurStateHomework = (int)LoadState.FirstTime;
                else
                {
                    if (localVersionHomework.VersionNumber == serverVersionHomework.VersionNumber)
                        CurStateHomework = (int)LoadState.Ready;
                    else
                        CurStateHomework = (int)LoadState.Update;
                }
                PreStateHomework = CurStateHomework;
                if (localVersionHomework == null && serverVersionHomework != null)
                    localVersionHomework = new RehabilitationVersion() { ID = serverVersionHomework.ID };
            }

            // Fills the display fields. In homework mode it also starts the prescription count,
            // which reads ItemHomework.EName.
            InitMe();

            if (_isExItemViewModel)
                UpdateUI(true);
            else
                UpdateUI(false);
        }

        /// <summary>
        /// Builds a card for the training package alone, with the mode flag taken from the caller.
        /// ItemHomework is never assigned here, so the homework block below is skipped and the UI
        /// reflects the training state.
        /// </summary>
        public RehabilitationItemViewModel(DtoRehabilitation _Item, RehabilitationVersion _serverVersion, RehabilitationVersion _localVersion, bool isExItemViewModel)
        {
            ItemTraining = _Item;
            localVersionTraining = _localVersion;
            serverVersionTraining = _serverVersion;
            _isExItemViewModel = isExItemViewModel;

            if (localVersionTraining == null)
                CurStateTraining = (int)LoadState.FirstTime;
            else
            {
                if (localVersionTraining.VersionNumber == serverVersionTraining.VersionNumber)
                    CurStateTraining = (int)LoadState.Ready;
                else
                    CurStateTraining = (int)LoadState.Update;
            }
            PreStateTraining = CurStateTraining;
            if (localVersionTraining == null && serverVersionTraining != null)
                localVersionTraining = new RehabilitationVersion() { ID = serverVersionTraining.ID };

            if (ItemHomework != null)
            {
                if (localVersionHomework == null)
                    CurStateHomework = (int)LoadState.FirstTime;
                else
                {
                    if (localVersionHomework.VersionNumber == serverVersionHomework.VersionNumber)
                        CurStateHomework = (int)LoadState.Ready;
                    else
                        CurStateHomework = (int)LoadState.Update;
                }
                PreStateHomework = CurStateHomework;
                if (localVersionHomework == null && serverVersionHomework != null)
                    localVersionHomework = new RehabilitationVersion() { ID = serverVersionHomework.ID };
            }

            InitMe();

            UpdateUI(true);
        }

        void InitMe()
        {
            // A failed thumbnail load is swallowed and leaves ThumbnaiImage null.
            try
            {
                ThumbnaiImage = RecordHelper.GetRehabilitationThumbnailBitmapImage(ItemTraining);
            }
            catch { }

            ItemTitle = ItemTraining.Name;

            // Keeps only the text before the first '#', so "abc#def" shows "abc". A null
            // Introduction throws here.
            string[] temp = ItemTraining.Introduction.Split(new char[] { '#' });
            ItemIntroduction = string.Format("简介：{0}", temp[0]);

            if (_isExItemViewModel)
            {
                TrainingVisible = Visibility.Visible;
                HomeworkVisible = Visibility.Collapsed;
                NumberPrescriptionsVisibility = Visibility.Collapsed;
            }
            else
            {
                // Only non-doctor roles see the prescription count. In both cases this branch
                // shows homework and hides training.
                if (DortaLia.Common.GloabInfo.userInfo.RoleType == ((int)ENUM_ROLETYPE.Doctor))
                {
                    NumberPrescriptionsVisibility = Visibility.Collapsed;
                }
                else
                {
                    NumberPrescriptionsVisibility = Visibility.Visible;
                }

                TrainingVisible = Visibility.Collapsed;
                HomeworkVisible = Visibility.Visible;
                GetEffectivePrescriptionNumber();
            }
        }

        /// <summary>
        /// Counts prescription records from the last seven days on a background task and publishes
        /// the total to NumberPrescriptions. Each URL for the homework EName is fetched in turn and
        /// the counts are summed. A response that fails to parse adds nothing, and an EName with no
        /// URLs leaves the count unchanged.
        /// </summary>
        void GetEffectivePrescriptionNumber()
        {
            Task.Factory.StartNew(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                // Staggered delay; see GIndex.
                Thread.Sleep(++GIndex * 10);
                List<string> urls = GetUrls(ItemHomework.EName);
                if (urls == null) return;
                int trainingNumber = 0;
                urls.ForEach(url =>
                {
                    string retJson = WebHelper.Get(url);
                    try
                    {
                        var list = JsonConvert.DeserializeObject<List<PrescriptionRecord>>(retJson);
                        // A record counts while RecordTime plus seven days is not earlier than
                        // now. One from six days ago counts and one from eight does not. A null
                        // list adds zero.
                        var effList = list?.Where(m => m.RecordTime.AddDays(7) >= DateTime.Now);
                        trainingNumber = trainingNumber + (effList?.Count() ?? 0);
                    }
                    catch { }
                });
                // Raised from the task's thread. The setter notifies bindings.
                NumberPrescriptions = trainingNumber;
            }).ContinueWith(t =>
            {
                // Reading Exception marks any failure of the task as observed; nothing else is
                // done with it.
                var ex = t.Exception;
            });
            System.Threading.Thread.Sleep(100);
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Maps a homework EName to its record-query URLs, each carrying the session token as a
        /// query parameter. Some names map to several endpoints, and the caller sums their counts.
        /// Any other name returns null.
        /// </summary>
        List<string> GetUrls(string ename)
        {
            switch (ename)
            {
                case "DrMusic-M11Homework":
                case "DrMusic-M12Homework":
                case "DrMusic-M13Homework":
                    return new List<string>() { "http://api.rehabcloud.example/Prescription/M1Record?token=" + GloabInfo.Token };
                case "DrBrain-B1Homework":
                    return new List<string>() { "http://api.rehabcloud.example/Prescription/NewBrainRecord?token=" + GloabInfo.Token };
                case "DrSpeech-S41Homework":
                    return new List<string>() { "http://api.rehabcloud.example/Prescription/L4OralMotorTherapyRecord?token=" + GloabInfo.Token };
                case "DrSpeech-S42Homework":
                    return new List<string>() { "http://api.rehabcloud.example/Prescription/S4ArticulationSpeechRecord?token=" + GloabInfo.Token };
                case "DrSpeech-S43Homework":
                    return new List<string>() { "http://api.rehabcloud.example/Prescription/PhonemeAcquisitionRecord?token=" + GloabInfo.Token,
                                                "http://api.rehabcloud.example/Prescription/PhonemeContrastRecord?token=" + GloabInfo.Token,
                                                "http://api.rehabcloud.example/Prescription/PhonemeGuideRecord?token=" + GloabInfo.Token
                    };
                case "DrLanguage-L42Homework":
                    return new List<string>() { "http://api.rehabcloud.example/Prescription/L4WordsRecognitionRecord?token=" + GloabInfo.Token,
                        "http://api.rehabcloud.example/Prescription/L4WordsCognitionRecord?token=" + GloabInfo.Token};
                case "DrLanguage-L43Homework":
                    return new List<string>() { "http://api.rehabcloud.example/Prescription/L4WordsGroupRecord?token=" + GloabInfo.Token };
                case "DrLanguage-L44Homework":
                    return new List<string>() { "http://api.rehabcloud.example/Prescription/L4SentenceCognitionRecord?token=" + GloabInfo.Token,
                                                "http://api.rehabcloud.example/Prescription/L4SentenceRecognizeRecord?token=" + GloabInfo.Token
                                              };
                case "DrLanguage-L45Homework":
                    return new List<string>() { "http://api.rehabcloud.example/Prescription/L4KnowPassageRecord?token=" + GloabInfo.Token };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Raised when a package joins the download queue, and again when it leaves by cancel,
        /// stop, failure or completion.
        /// </summary>
        public delegate void AddToDownloadListHandler(object sender, RehabItemType? itemtype);
        public event AddToDownloadListHandler AddToDownloadList;

        public delegate void RemoveFromDownloadListHandler(object sender, RehabItemType? itemtype);
        public event RemoveFromDownloadListHandler RemoveFromDownloadList;

        /// <summary>
        /// Public entry for the queue. It sets Preparing and re-enters the click handler, whose
        /// Preparing branch starts the URL query. A null type takes the homework branch.
        /// </summary>
        public void StartToDownload(RehabItemType? type = RehabItemType.Training)
        {
            if (type == RehabItemType.Training)
            {
                CurStateTraining = (int)LoadState.Preparing;
                this.BtnStartTraining_Click();
            }
            else
            {
                CurStateHomework = (int)LoadState.Preparing;
                this.BtnStartHomework_Click();
            }
        }

        /// <summary>
        /// One handler covers every state. FirstTime, Update and UpdateFailed pass a disk-space
        /// check, join the queue and become Waiting. Waiting cancels back to PreStateTraining.
        /// Preparing starts the URL query, Updating stops the download and returns to Update, and
        /// Ready launches the program. The later checks are separate ifs, so after queuing the
        /// state is Waiting and none of them match.
        /// </summary>
        void BtnStartTraining_Click()
        {
            try
            {
                if (_IsExecutingTraining) return;

                if (CurStateTraining == (int)LoadState.FirstTime || CurStateTraining == (int)LoadState.Update || CurStateTraining == (int)LoadState.UpdateFailed)
                {
                    // If disk capacity is short, a message box says so and nothing is queued.
                    if (!RecordHelper.HasEnoughCapacity())
                    {
                        MessageBox.Show("硬盘容量不足！");
                        return;
                    }
                    AddToDownloadList?.Invoke(this, RehabItemType.Training);

                    CurStateTraining = (int)LoadState.Waiting;

                    UpdateUI(true);
                }
                else if (CurStateTraining == (int)LoadState.Waiting) // cancel
                {

                    RemoveFromDownloadList?.Invoke(this, RehabItemType.Training);

                    CurStateTraining = this.PreStateTraining;

                    UpdateUI(true);
                    return;
                }

                if (CurStateTraining == (int)LoadState.Preparing)
                {
                    // BeginInvoke runs GetUpdateUrlsTraining on a pool thread and then
                    // DCallbackTraining. The delegate is passed as state so the callback can call
                    // EndInvoke.
                    DGetUpdateUrlsTraining dd = new DGetUpdateUrlsTraining(this.GetUpdateUrlsTraining);
                    dd.BeginInvoke(new AsyncCallback(DCallbackTraining), dd);

                    UpdateUI(true);
                }
                if (CurStateTraining == (int)LoadState.Updating)
                {
                    // The downloader exists here, because Updating is set only after
                    // DCallbackTraining creates it.
                    _DownloadFileTraining.Stop();
                    RemoveFromDownloadList?.Invoke(this, RehabItemType.Training);

                    CurStateTraining = (int)LoadState.Update;

                    UpdateUI(true);
                    return;
                }

                if (CurStateTraining == (int)LoadState.Ready)
                {
                    Start();
                    return;
                }
            }
            catch (Exception e)
            {
                // Any exception shows a generic error message and leaves the state where it was.
                MessageBox.Show("程序异常，若无法使用请重新打开！");
            }
        }

        /// <summary>
        /// Same state machine as BtnStartTraining_Click, for the homework package. It refreshes
        /// with UpdateUI(false) and launches with Start(false).
        /// </summary>
        void BtnStartHomework_Click()
        {
            try
            {
                if (_IsExecutingHomework) return;

                if (CurStateHomework == (int)LoadState.FirstTime || CurStateHomework == (int)LoadState.Update || CurStateHomework == (int)LoadState.UpdateFailed)
                {
                    if (!RecordHelper.HasEnoughCapacity())
                    {
                        MessageBox.Show("硬盘容量不足！");
                        return;
                    }
                    AddToDownloadList?.Invoke(this, RehabItemType.Homework);

                    CurStateHomework = (int)LoadState.Waiting;

                    UpdateUI(false);
                }
                else if (CurStateHomework == (int)LoadState.Waiting) // cancel
                {

                    RemoveFromDownloadList?.Invoke(this, RehabItemType.Homework);

                    CurStateHomework = this.PreStateHomework;

                    UpdateUI(false);
                    return;
                }

                if (CurStateHomework == (int)LoadState.Preparing)
                {
                    DGetUpdateUrlsHomework dd = new DGetUpdateUrlsHomework(this.GetUpdateUrlsHomework);
                    dd.BeginInvoke(new AsyncCallback(DCallbackHomework), dd);

                    UpdateUI(false);
                }
                if (CurStateHomework == (int)LoadState.Updating)
                {
                    _DownloadFileHomework.Stop();
                    RemoveFromDownloadList?.Invoke(this, RehabItemType.Homework);

                    CurStateHomework = (int)LoadState.Update;

                    UpdateUI(false);
                    return;
                }

                if (CurStateHomework == (int)LoadState.Ready)
                {
                    Start(false);
                    return;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("程序异常，若无法使用请重新打开！");
            }
        }

        /// <summary>
        /// The mode flag decides which package the card's button drives.
        /// </summary>
        public void UserButtonClickMethod()
        {
            if (_isExItemViewModel)
            {
                BtnStartTraining_Click();
            }
            else
            {
                BtnStartHomework_Click();
            }
        }

        public void ResettingMethod()
        {
            // The dialog warns that downloaded content is removed and asks the user to close
            // security software. Only Yes continues.
            MessageBoxResult mbr = MessageBox.Show("(1)点击重置,原下载内容将被删除,重置后需手动重新下载\n\n(2)重置下载前,请先关闭杀毒软件和安全软件", "重置说明", MessageBoxButton.YesNo);
            if (mbr == MessageBoxResult.Yes)
            {
                if (_isExItemViewModel)
                {
                    CurStateTraining = (int)LoadState.FirstTime;
                    ProgressBarVisibility = Visibility.Collapsed;
                    ResettingVisibility = Visibility.Collapsed;

                    // "0" is the same value the update query sends when no version is known, so
                    // the next download asks for the package from version zero.
                    localVersionTraining.VersionNumber = "0";
                    RecordHelper.SaveRehabilitationLocalVersion(localVersionTraining);
                }
                else
                {
                    CurStateHomework = (int)LoadState.FirstTime;
                    ProgressBarVisibility = Visibility.Collapsed;
                    ResettingVisibility = Visibility.Collapsed;

                    localVersionHomework.VersionNumber = "0";
                    RecordHelper.SaveRehabilitationLocalVersion(localVersionHomework);
                }
            }
        }

        /// <summary>
        /// Waiting, Preparing, Updating and UpdateFailed show the bar. FirstTime and Update hide
        /// it. Ready hides the bar and shows the reset button. Any other state leaves the bar as it
        /// was.
        /// </summary>
        public void UpdateUI(bool isTraining = true)
        {
            LoadState loadState = (LoadState)(isTraining ? CurStateTraining : CurStateHomework);

            // The reset button is hidden unless the state is Ready.
            ResettingVisibility = Visibility.Collapsed;

            if (loadState == LoadState.Waiting)
            {
                ProgressBarVisibility = Visibility.Visible;
            }

            if (loadState == LoadState.Preparing || loadState == LoadState.Updating || loadState == LoadState.UpdateFailed)
            {
                ProgressBarVisibility = Visibility.Visible;
            }
            if (loadState == LoadState.FirstTime || loadState == LoadState.Update)
            {
                ProgressBarVisibility = Visibility.Collapsed;
            }
            else
            if (loadState == LoadState.Ready)
            {
                ResettingVisibility = Visibility.Visible;
                ProgressBarVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Launches the downloaded program as a separate process. It returns true once the process
        /// starts. If another rehabilitation program is already running, it shows a message and
        /// returns false. If anything in the launch throws, it marks the package FirstTime with
        /// local version "0" and saves it, so the user has to download again.
        /// </summary>
        bool Start(bool isTraining = true)
        {
            if (DortaLia.Common.Helper.ProcessHelper.HasRehabExeRunning())
            {
                MessageBox.Show("同时只能打开一个设备，请关闭其他设备后重试！");
                return false;
            }

            try
            {
                // Year through second, comma-separated, wrapped in fixed text and encrypted with
                // InnerCryptHelper.
                string signtime = DateTime.Now.ToString("yyyy,MM,dd,HH,mm,ss");
                string encryptKey = InnerCryptHelper.Encrypt("tyg," + signtime + ",kfy", "<ENCRYPT_KEY>");
                // One argument joined with dashes, in this order: encrypted stamp, token, package
                // ID, client type as int.
                string param = string.Format("{0}-{1}-{2}-{3}", encryptKey, GloabInfo.Token, isTraining ? ItemTraining.ID : ItemHomework.ID, (int)ApiUrlConfigHelper.clientType);
                string ename = isTraining ? ItemTraining.EName : ItemHomework.EName;
                // The program name is the segment after the first dash in EName, so "Abc-Xyz"
                // gives "Xyz". An EName with no dash throws here and lands in the catch.
                string appName = ename.Split('-')[1];
                string exePath = String.Empty;
                // Training mode starts Start.exe in the package folder; homework mode starts the
                // .exe named after appName.
                if (_isExItemViewModel)
                {
                    exePath = Path.Combine(GloabInfo.CurSetting.RehabilitationDownloadPath, ename, "Start.exe");
                }
                else
                {
                    exePath = Path.Combine(GloabInfo.CurSetting.RehabilitationDownloadPath, ename, appName + ".exe");
                }

                Process PreProcess = new Process();
                PreProcess.StartInfo.UseShellExecute = false;
                PreProcess.StartInfo.CreateNoWindow = true;
                PreProcess.StartInfo.FileName = exePath;
                PreProcess.StartInfo.LoadUserProfile = true;
                // The working directory is the package folder, matching the folder of the
                // executable.
                PreProcess.StartInfo.WorkingDirectory = GloabInfo.CurSetting.RehabilitationDownloadPath + "\\" + ename;
                PreProcess.StartInfo.Arguments = param;
                PreProcess.Start();
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("该康复软件异常，请重新下载！");
                if (isTraining)
                {
                    localVersionTraining.VersionNumber = "0";
                    CurStateTraining = (int)LoadState.FirstTime;

                    RecordHelper.SaveRehabilitationLocalVersion(localVersionTraining);
                }
                else
                {
                    localVersionHomework.VersionNumber = "0";
                    CurStateHomework = (int)LoadState.FirstTime;

                    RecordHelper.SaveRehabilitationLocalVersion(localVersionHomework);
                }
                return false;
            }
        }

        delegate void DGetUpdateUrlsTraining();

        /// <summary>
        /// Runs on a pool thread. It sets the busy flag and clears the URL list first, so any
        /// failure leaves the list null for the callback. It sends the package ID and the local
        /// version ("0" when unknown). A null response shows a network message, and a response of
        /// two characters or fewer, such as "[]", shows an interface error. Anything else is parsed
        /// as a JSON list of strings.
        /// </summary>
        void GetUpdateUrlsTraining()
        {
            _IsExecutingTraining = true;
            _UpdateUrlsTraining = null;

            string nowVerNum = (localVersionTraining != null && localVersionTraining.VersionNumber != null) ? localVersionTraining.VersionNumber : "0";
            var response = WebHelper.Get(string.Format(ApiUrlConfigHelper.GetApiUrlValue("getlatesturlsandsize"), ItemTraining.ID, nowVerNum));

            if (response == null)
            {
                MessageBox.Show("对不起，您的网络连接不畅通，请稍后重试！");
            }
            else if (response.Length <= 2)
            {
                MessageBox.Show("对不起，接口返回异常，请稍后重试！");
            }
            else
            {
                _UpdateUrlsTraining = JsonConvert.DeserializeObject<List<string>>(response);
            }
        }

        /// <summary>
        /// EndInvoke rethrows any exception from GetUpdateUrlsTraining; it is only logged, and the
        /// URL list decides what happens next.
        /// </summary>
        void DCallbackTraining(IAsyncResult ar)
        {
            try { ((DGetUpdateUrlsTraining)ar.AsyncState).EndInvoke(ar); }
            catch (Exception ex) { LogHelper.SaveLog("Function:GetUpdateUrlsTraining;Exception:" + ex.ToString()); }

            // On failure the busy flag clears, the package leaves the queue, and the state returns
            // to FirstTime, even if it had been Update.
            if (_UpdateUrlsTraining == null)
            {
                _IsExecutingTraining = false;
                RemoveFromDownloadList?.Invoke(this, RehabItemType.Training);

                CurStateTraining = (int)LoadState.FirstTime;

                UpdateUI(true);

            }
            else
            {
                // The downloader's config file sits in the download folder as EName plus
                // ".config".
                string configFile = Path.Combine(GloabInfo.CurSetting.RehabilitationDownloadPath, ItemTraining.EName + ".config");

                _DownloadFileTraining = new RehabDownloadFile(ItemTraining.EName, configFile, _UpdateUrlsTraining, UpdateProgressTraining);

                // Updating is set before Start, so a click during the download reaches the Stop
                // branch.
                CurStateTraining = (int)LoadState.Updating;
                UpdateUI(true);

                bool start = _DownloadFileTraining.Start();

                // If Start reports failure, only the busy flag is cleared; no version is saved.
                if (!start) { _IsExecutingTraining = false; return; }


                // Saves the server version number as the target on the local record.
                localVersionTraining.TargetVersionNumber = serverVersionTraining.VersionNumber;
                RecordHelper.SaveRehabilitationLocalVersion(localVersionTraining);
                _IsExecutingTraining = false;
            }
        }

        /// <summary>
        /// RehabDownloadFile calls this with progress as a fraction from 0 to 1 and speed in bytes
        /// per second. For example, 0.456 gives DoubleBarValue 45.
        /// </summary>
        void UpdateProgressTraining(float progress, long speed)
        {
            DoubleBarValue = (int)(100 * progress);
            SpeedStr = GetSpeedString(speed);

            if (progress == 1)
            {
                // For ID 2, the server versions of IDs 2, 61 and 62 are all saved locally and the
                // homework state also becomes Ready, so these packages complete together.
                if (localVersionTraining.ID == 2)
                {
                    var servers = RecordHelper.GetRehabilitationServerVersion();
                    var f = servers.FindAll(v => v.ID == 2 || v.ID == 61 || v.ID == 62);
                    foreach (var ff in f)
                    {
                        RecordHelper.SaveRehabilitationLocalVersion(ff);
                    }
                    CurStateHomework = (int)LoadState.Ready;
                }

                CurStateTraining = (int)LoadState.Ready;
                UpdateUI(true);

                RemoveFromDownloadList?.Invoke(this, RehabItemType.Training);
                // The local record becomes the server object itself and is saved, so later version
                // comparisons match.
                localVersionTraining = serverVersionTraining;
                RecordHelper.SaveRehabilitationLocalVersion(localVersionTraining);
                System.Threading.Thread.Sleep(100);
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        delegate void DGetUpdateUrlsHomework();

        /// <summary>
        /// Homework counterpart of GetUpdateUrlsTraining, with the same flag, null and length
        /// rules, using ItemHomework.ID and localVersionHomework.
        /// </summary>
        void GetUpdateUrlsHomework()
        {
            _IsExecutingHomework = true;
            _UpdateUrlsHomework = null;

            string nowVerNum = (localVersionHomework != null && localVersionHomework.VersionNumber != null) ? localVersionHomework.VersionNumber : "0";
            var response = WebHelper.Get(string.Format(ApiUrlConfigHelper.GetApiUrlValue("getlatesturlsandsize"), ItemHomework.ID, nowVerNum));

            if (response == null)
            {
                MessageBox.Show("对不起，您的网络连接不畅通，请稍后重试！");
            }
            else if (response.Length <= 2)
            {
                MessageBox.Show("对不起，接口返回异常，请稍后重试！");
            }
            else
            {
                _UpdateUrlsHomework = JsonConvert.DeserializeObject<List<string>>(response);
            }
        }

        /// <summary>
        /// Homework counterpart of DCallbackTraining. Failure returns the state to FirstTime, and
        /// success creates the homework downloader with UpdateProgressHomework.
        /// </summary>
        void DCallbackHomework(IAsyncResult ar)
        {
            try { ((DGetUpdateUrlsHomework)ar.AsyncState).EndInvoke(ar); }
            catch (Exception ex) { LogHelper.SaveLog("Function:GetUpdateUrlsHomework;Exception:" + ex.ToString()); }

            if (_UpdateUrlsHomework == null)
            {
                _IsExecutingHomework = false;
                RemoveFromDownloadList?.Invoke(this, RehabItemType.Homework);

                CurStateHomework = (int)LoadState.FirstTime;

                UpdateUI(false);

            }
            else
            {
                string configFile = Path.Combine(GloabInfo.CurSetting.RehabilitationDownloadPath, ItemHomework.EName + ".config");

                _DownloadFileHomework = new RehabDownloadFile(ItemHomework.EName, configFile, _UpdateUrlsHomework, UpdateProgressHomework);

                CurStateHomework = (int)LoadState.Updating;
                UpdateUI(false);

                bool start = _DownloadFileHomework.Start();

                if (!start) { _IsExecutingHomework = false; return; }


                // Saves the server version number as the target on the local homework record.
                localVersionHomework.TargetVersionNumber = serverVersionHomework.VersionNumber;
                RecordHelper.SaveRehabilitationLocalVersion(localVersionHomework);
                _IsExecutingHomework = false;
            }
        }

        /// <summary>
        /// Homework counterpart of UpdateProgressTraining, with the same percentage and speed
        /// conversion.
        /// </summary>
        void UpdateProgressHomework(float progress, long speed)
        {
            DoubleBarValue = (int)(100 * progress);
            SpeedStr = GetSpeedString(speed);

            if (progress == 1)
            {
                // For IDs 61 or 62, the server versions of IDs 2, 61 and 62 are saved together and
                // the training state also becomes Ready, mirroring the training callback.
                if (localVersionHomework.ID == 61 || localVersionHomework.ID == 62)
                {
                    var servers = RecordHelper.GetRehabilitationServerVersion();
                    var f = servers.FindAll(v => v.ID == 2 || v.ID == 61 || v.ID == 62);
                    foreach (var ff in f)
                    {
                        RecordHelper.SaveRehabilitationLocalVersion(ff);
                    }

                    CurStateTraining = (int)LoadState.Ready;
                }

                CurStateHomework = (int)LoadState.Ready;
                UpdateUI(false);

                RemoveFromDownloadList?.Invoke(this, RehabItemType.Homework);
                // Replaces the local record with the server object and saves it, so the next
                // comparison yields Ready.
                localVersionHomework = serverVersionHomework;
                RecordHelper.SaveRehabilitationLocalVersion(localVersionHomework);
            }
        }

        /// <summary>
        /// Integer-divides bytes per second by 1024 to get K. At 1000 K or more it divides by 1024
        /// again and shows two decimals. For example, 512000 gives "500 K/s", and 2097152 gives
        /// 2048 K, then "2.00 M/s". From 1000 to 1023 K it shows values just under 1, such as "0.98
        /// M/s".
        /// </summary>
        string GetSpeedString(long speed)
        {
            speed /= 1024;
            if (speed >= 1000)
                return string.Format("{0} M/s", (speed / 1024f).ToString("0.00"));
            else
                return string.Format("{0} K/s", speed);
        }

        /// <summary>
        /// Only RecordTime is read from each JSON record; Json.NET ignores the other fields by
        /// default.
        /// </summary>
        private class PrescriptionRecord
        {
            public DateTime RecordTime { get; set; }
        }
    }
}
