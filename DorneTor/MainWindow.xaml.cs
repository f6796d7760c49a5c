/*
 * Fills the course, assessment and rehabilitation lists from the local records and keeps a queue
 * of rehabilitation downloads. Each item is paired with its server version by ID or Uid and
 * skipped when it has none; the local version may be absent. The lists load at once and again when
 * LoginWindow posts LocalItemsSynced through the MvvmLight messenger. Rehabilitation view models
 * raise add and remove events; both handlers hop to the dispatcher, so the two queues are only
 * touched on the UI thread, and at most three downloads run at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using DorneTor.Helper;
using DorneTor.ViewModel;
using DortaLia.Common;
using DortaLia.Common.Enums;
using DortaLia.Common.Model;
using DortaLia.Common.Unitil;
using GalaSoft.MvvmLight.Messaging;

namespace DorneTor
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑: the course, assessment and rehabilitation lists, built from the
    /// local records, and the queue of rehabilitation downloads.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 同时下载的康复项目数上限
        /// </summary>
        private const int MaxRunningDownloads = 3;

        /// <summary>
        /// First in, first out. Tuple equality compares its two items, so Remove finds a task even
        /// though each handler builds a new tuple.
        /// </summary>
        private readonly List<Tuple<RehabilitationItemViewModel, RehabItemType?>> waitingDownloads = new List<Tuple<RehabilitationItemViewModel, RehabItemType?>>();
        /// <summary>
        /// Stays at or below MaxRunningDownloads because tasks are only moved here by
        /// StartWaitingDownloads.
        /// </summary>
        private readonly List<Tuple<RehabilitationItemViewModel, RehabItemType?>> runningDownloads = new List<Tuple<RehabilitationItemViewModel, RehabItemType?>>();

        public MainWindow()
        {
            InitializeComponent();
            // SyncLocalItems runs on another thread as this window opens; its new lists are shown when it is done.
            Messenger.Default.Register<NotificationMessage>(this, m =>
            {
                // Other notifications on the shared messenger are ignored.
                if (m.Notification == LoginWindow.LocalItemsSynced)
                    Dispatcher.BeginInvoke(new Action(LoadItems));
            });
            // Shows whatever records exist now; the synced message replaces all three ItemsSource
            // lists with newly built view models.
            LoadItems();
        }

        private void LoadItems()
        {
            CourseList.ItemsSource = CreateCourseItems();
            AssessmentList.ItemsSource = CreateAssessmentItems();
            RehabilitationList.ItemsSource = CreateRehabilitationItems();
        }

        private List<CourseItemViewModel> CreateCourseItems()
        {
            List<CourseVersion> server = RecordHelper.GetCourseServerVersion();
            List<CourseVersion> local = RecordHelper.GetCourseLocalVersion();
            List<CourseItemViewModel> list = new List<CourseItemViewModel>();
            foreach (DtoOutCourse item in RecordHelper.GetCourseItems())
            {
                // Matched by ID; if the records hold duplicate IDs, the first entry wins.
                CourseVersion sv = server.FirstOrDefault(v => v.ID == item.ID);
                if (sv == null) continue;
                list.Add(new CourseItemViewModel(item, sv, local.FirstOrDefault(v => v.ID == item.ID)));
            }
            return list;
        }

        private List<AssessmentItemViewModel> CreateAssessmentItems()
        {
            List<AssessmentVersion> server = RecordHelper.GetAssessmentServerVersion();
            List<AssessmentVersion> local = RecordHelper.GetAssessmentLocalVersion();
            string desFolder = Path.Combine(GloabInfo.CurSetting.DownloadFilePath, "Assessment");
            // The zip is downloaded straight into this folder.
            Directory.CreateDirectory(desFolder);
            List<AssessmentItemViewModel> list = new List<AssessmentItemViewModel>();
            foreach (DtoOutAssessment item in RecordHelper.GetAssessmentItems())
            {
                AssessmentVersion sv = server.FirstOrDefault(v => v.UID == item.Uid);
                if (sv == null) continue;
                AssessmentVersion lv = local.FirstOrDefault(v => v.UID == item.Uid);
                AssessmentItemViewModel vm = new AssessmentItemViewModel(lv, sv)
                {
                    Item = item,
                    ItemTitle = item.Name,
                    ItemIntroduction = item.Introduction,
                    ThumbnaiImage = RecordHelper.GetAssessmentThumbnailBitmapImage(item),
                    desFolder = desFolder,
                    zipPath = Path.Combine(desFolder, item.Uid + ".zip"),
                };
                // No local version gives NotLoaded; local "1.2" and server "1.2" give Complete;
                // "1.1" against "1.2" gives NeedUpdate. The version strings are compared exactly,
                // so "1.2" against "1.20" also counts as NeedUpdate.
                vm.OrginState = (int)(lv == null ? LoadState.NotLoaded : lv.VersionNumber == sv.VersionNumber ? LoadState.Complete : LoadState.NeedUpdate);
                // CurState starts equal to OrginState.
                vm.CurState = vm.OrginState;
                list.Add(vm);
            }
            return list;
        }

        private List<RehabilitationItemViewModel> CreateRehabilitationItems()
        {
            List<RehabilitationVersion> server = RecordHelper.GetRehabilitationServerVersion();
            List<RehabilitationVersion> local = RecordHelper.GetRehabilitationLocalVersion();
            List<RehabilitationItemViewModel> list = new List<RehabilitationItemViewModel>();
            foreach (DtoRehabilitation item in RecordHelper.GetRehabilitationItems())
            {
                RehabilitationVersion sv = server.FirstOrDefault(v => v.ID == item.ID);
                if (sv == null) continue;
                RehabilitationVersion lv = local.FirstOrDefault(v => v.ID == item.ID);
                // The test is case-sensitive. A name ending in "Homework" uses the six-argument
                // constructor, which receives the same item and versions twice; every other item
                // uses the four-argument one.
                RehabilitationItemViewModel vm = item.EName.EndsWith("Homework")
                    ? new RehabilitationItemViewModel(item, sv, lv, item, sv, lv)
                    : new RehabilitationItemViewModel(item, sv, lv, true);
                // These handlers are what connect the item's buttons to the download queue below.
                vm.AddToDownloadList += AddToDownloadList;
                vm.RemoveFromDownloadList += RemoveFromDownloadList;
                list.Add(vm);
            }
            return list;
        }

        private void AddToDownloadList(object sender, RehabItemType? itemtype)
        {
            // The sender must be a RehabilitationItemViewModel, or the cast throws.
            var task = Tuple.Create((RehabilitationItemViewModel)sender, itemtype);
            // Queued after the click handler has returned, so the item is already Waiting when it starts.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                waitingDownloads.Add(task);
                StartWaitingDownloads();
            }));
        }

        private void RemoveFromDownloadList(object sender, RehabItemType? itemtype)
        {
            var task = Tuple.Create((RehabilitationItemViewModel)sender, itemtype);
            // Raised from the download thread too.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The task is removed from whichever queue holds it; removing a task that is
                // absent does nothing. The freed slot is then refilled.
                waitingDownloads.Remove(task);
                runningDownloads.Remove(task);
                StartWaitingDownloads();
            }));
        }

        private void StartWaitingDownloads()
        {
            // Example: with 3 running and 2 waiting, nothing starts. After one is removed, 2 are
            // running, and the oldest waiting task starts.
            while (runningDownloads.Count < MaxRunningDownloads && waitingDownloads.Count > 0)
            {
                var task = waitingDownloads[0];
                waitingDownloads.RemoveAt(0);
                runningDownloads.Add(task);
                // Called on the dispatcher thread, after the task has been counted as running.
                task.Item1.StartToDownload(task.Item2);
            }
        }

        private void AttachmentsButton_Click(object sender, RoutedEventArgs e)
        {
            // Modal, so this window is blocked until the attachments window closes.
            new AttachmentsWindow { Owner = this }.ShowDialog();
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // The login window is only hidden, so the client ends here.
            Application.Current.Shutdown();
        }
    }
}
