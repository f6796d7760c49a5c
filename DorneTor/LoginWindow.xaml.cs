/*
 * Runs the login window of a desktop client. On load it may start an updater or a move script and
 * exit, exits when GetProcessesByMyself reports more than one process, and fills the account box
 * from stored accounts. A login runs on a background task: it sends an "ask" WM_COPYDATA message
 * to every top-level window with this window's title, waits for the replies, then requests a
 * token, privileges, account details and balance from the server. On success it saves the account
 * record, starts a background item sync, opens MainWindow and hides itself. The login task and
 * WndProc share the InterprocessCommunication counters, and background UI work goes through
 * DelegateUpdate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using DortaLia.Common.Model;
using DortaLia.Common.Helper;
using System.Linq;
using DorneTor.Helper;
using DorneTor.Model;
using Newtonsoft.Json;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using DortaLia.Common;
using System.Diagnostics;
using static DortaLia.Common.Helper.ProcessHelper;
using System.Threading;
using System.Runtime.InteropServices;
using DortaLia.Common.Enums;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Interop;
using System.IO;
using IWshRuntimeLibrary;
using System.Net;
using System.Text;


namespace DorneTor
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// CheckUpdate fills both fields and compares only their VersionNumber strings.
        /// </summary>
        private TVersion localVersion;
        private TVersion serverVersion;
        /// <summary>
        /// UpdateLocalAccounts replaces this collection and binds it as the source of
        /// ListUserInfoViewSource. A successful login adds new accounts to it and the delete button
        /// removes them, so the list updates while the window is open.
        /// </summary>
        private ObservableCollection<LoginAccount> localAccounts = new ObservableCollection<LoginAccount>();

        /// <summary>
        /// Win32 entry points for finding windows by title and exchanging WM_COPYDATA messages with
        /// other client instances.
        /// </summary>
        [DllImport("user32", EntryPoint = "ChangeWindowMessageFilter")]
        public static extern bool ChangeWindowMessageFilter(uint msg, int flags);

        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

        [DllImport("User32.dll", EntryPoint = "FindWindowEx")]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpClassName, string lpWindowName);

        /// <summary>
        /// This overload passes CopyDataStruct by reference, so the receiver gets a pointer to the
        /// marshalled struct in lParam. The call blocks until the target window procedure returns.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref CopyDataStruct lParam);

        /// <summary>
        /// Matches the Win32 COPYDATASTRUCT layout. lpData is marshalled as an ANSI string, so
        /// cbData must count ANSI bytes including the terminator.
        /// </summary>
        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }
        /// <summary>
        /// The window has no taskbar button. Each time it becomes visible again, for example after
        /// being hidden at login, both checkboxes are reset from the current GloabInfo.userInfo and
        /// are unchecked when there is none.
        /// </summary>
        public LoginWindow()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            this.IsVisibleChanged += (ss, ee) =>
            {
                if (this.IsVisible)
                {
                    this.RemPwd.IsChecked = GloabInfo.userInfo?.RememberPassword ?? false;
                    this.AutoLogin.IsChecked = GloabInfo.userInfo?.AutoLogin ?? false;
                }
            };
        }

        /// <summary>
        /// The order matters. ResetUpdateExt and CheckUpdate can each end the process before logs
        /// are cleared, the single-instance check runs, or the accounts load.
        /// </summary>
        private void LoginWindowLoaded(object sender, RoutedEventArgs e)
        {
            //检查更新
            ResetUpdateExt();
            CheckUpdate();

            LogHelper.DeleteLog();

            // Any result with more than one process ends this copy at once, before settings or
            // accounts are loaded.
            Process[] procs = GetProcessesByMyself();
            if (procs != null && procs.Count() > 1)
            {
                //退出进程
                Environment.Exit(0);
            }
            GloabInfo.CurSetting = RecordHelper.GetSetting();

            //删除快捷键，使用开始菜单目录下的快捷方式
            string homePath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            //快捷方式文件路径
            if (System.IO.File.Exists(homePath + "/泰亿格康复云.lnk"))
                System.IO.File.Delete(homePath + "/泰亿格康复云.lnk");

            // Runs last; it fills the account drop-down and pre-fills the first stored account.
            UpdateLocalAccounts();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is down, which holds inside this
            // handler.
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
        }
        /// <summary>
        /// Also called with null arguments by the Enter key and by auto-login. The handler returns
        /// after starting the task; the 100 ms pause and forced collection run on the calling UI
        /// thread.
        /// </summary>
        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    if (NetHelper.TestConnect())
                    {
                        //验证是否已有应用程序实例
                        string strLoginName = "";
                        string strPassword = "";
                        List<IntPtr> iplist = new List<IntPtr>();
                        IntPtr ip = IntPtr.Zero;
                        // This block runs synchronously on the UI thread. The controls can only be
                        // read there, and iplist must be complete before the wait loop below
                        // starts.
                        DelegateUpdate(() =>
                        {
                            strLoginName = txt_UserName.Text?.Trim();
                            strPassword = txt_Passwd.Password?.Trim();
                            GloabInfo.userInfo = new LoginAccount() { LoginName = txt_UserName.Text?.Trim(), Password = txt_Passwd.Password?.Trim() };
                            // Both counters are reset before the questions go out, so replies from
                            // an earlier attempt cannot end this wait early.
                            InterprocessCommunication.ResponseNum = 0;
                            InterprocessCommunication.HasCurAccountLogged = false;
                            // A null class name with a zero parent walks top-level windows whose
                            // title equals this.Title. This window itself matches, so its own
                            // "ask" message reaches WndProc and counts as one response.
                            while ((ip = LoginWindow.FindWindowEx(IntPtr.Zero, ip, null, this.Title)) != IntPtr.Zero)
                            {
                                iplist.Add(ip);
                            }
                            iplist?.ForEach(p =>
                                    {
                                        string msg = "ask: 0";
                                        this.SendMessage("康复云客户端", msg, p);
                                    });
                        });

                        // Polls every millisecond until the replies equal the number of windows
                        // asked, or until one reply names the same account. For example, with
                        // three windows found the loop ends after the third WM_COPYDATA or at the
                        // first matching answer.
                        while (InterprocessCommunication.ResponseNum < iplist?.Count && !InterprocessCommunication.HasCurAccountLogged)
                        {
                            Thread.Sleep(1);
                        }

                        if (InterprocessCommunication.HasCurAccountLogged)
                        {
                            UpdateMsg(LoginState.HasLogged);
                        }
                        else if (string.IsNullOrWhiteSpace(GloabInfo.userInfo.LoginName) || string.IsNullOrWhiteSpace(GloabInfo.userInfo.Password))
                        {
                            UpdateMsg(LoginState.LoginNull);
                        }
                        else
                        {
                            UpdateMsg(LoginState.Logging);
                            // The "getversion2" template receives the escaped login name and
                            // password. An empty reply is a network error. A reply containing any
                            // of the three error markers is a login error. Anything else is parsed
                            // as JSON whose Msg is the token.
                            string response = WebHelper.Get(string.Format(ApiUrlConfigHelper.GetApiUrlValue("getversion2"), Uri.EscapeDataString(GloabInfo.userInfo.LoginName), Uri.EscapeDataString(GloabInfo.userInfo.Password)));
                            if (response == null || response == "")
                            {
                                UpdateMsg(LoginState.NetWorkError);
                                return;
                            }
                            else if (response.Contains("ErrCode") || response.Contains("错误") || response.Contains("password invalid"))
                            {
                                UpdateMsg(LoginState.LoginError);
                                return;
                            }

                            var lr = JsonConvert.DeserializeObject<UserTokenResponse>(response);
                            // Later requests either format the token into their URL or append it
                            // to the configured address.
                            GloabInfo.Token = lr.Msg;

                            string responseprivilege = WebHelper.Get(string.Format(ApiUrlConfigHelper.GetApiUrlValue("GetSoftwarePrivilege"), GloabInfo.Token));
                            GloabInfo.CurAccountSoftwarePrivilege = JsonConvert.DeserializeObject<SoftwarePrivilege>(responseprivilege);
                            string responseaccount = WebHelper.Get(ApiUrlConfigHelper.GetApiUrlValue("accountgettoken") + GloabInfo.Token);
                            // The server account replaces userInfo, so the typed password is
                            // written back onto it afterwards.
                            GloabInfo.userInfo = JsonConvert.DeserializeObject<LoginAccount>(responseaccount);
                            GloabInfo.userInfo.Password = strPassword;
                            // The token is already stored in GloabInfo when a DataInputor account
                            // is rejected here.
                            if (GloabInfo.userInfo.RoleType == (int)RoleType.DataInputor)
                            {
                                UpdateMsg(LoginState.InvalidRole);
                                return;
                            }

                            //获取当前用户临时权益值
                            string responsebalance = WebHelper.Get(ApiUrlConfigHelper.GetApiUrlValue("balancegettoken") + GloabInfo.Token);
                            // The balance reply is parsed as a bare JSON decimal.
                            decimal balance = JsonConvert.DeserializeObject<decimal>(responsebalance);
                            GloabInfo.userInfo.Balance = new Balance() { Id = GloabInfo.userInfo.ID, YunCardPoints = balance };

                            // UpdateItems starts its two tasks and pauses this worker thread about
                            // 200 ms in total.
                            UpdateItems();
                            DelegateUpdate(() =>
                            {
                                // Stored accounts are matched by exact login name; an account seen
                                // for the first time is added to the drop-down list.
                                LoginAccount curLogin = localAccounts.FirstOrDefault(m => m.LoginName == GloabInfo.userInfo.LoginName);
                                if (curLogin == null)
                                {
                                    curLogin = GloabInfo.userInfo;
                                    localAccounts.Add(curLogin);
                                }

                                // The avatar path is replaced only when saving returns a non-empty
                                // path.
                                string avatarPath = RecordHelper.SaveAvatar(curLogin);
                                if (!string.IsNullOrEmpty(avatarPath))
                                {
                                    GloabInfo.userInfo.AvatarPath = avatarPath;
                                }


                                GloabInfo.userInfo.RememberPassword = RemPwd.IsChecked == true;
                                GloabInfo.userInfo.AutoLogin = AutoLogin.IsChecked == true;
                                // The stored record keeps only these fields. The password is
                                // DES-encrypted when Remember is checked and stored as an empty
                                // string otherwise, which matches UserInfoRecord decrypting only
                                // when RememberPassword is set.
                                RecordHelper.SaveAccount(new LoginAccount { LoginName = GloabInfo.userInfo.LoginName, Password = RemPwd.IsChecked == true ? CryptHelper.DESEncrypt(GloabInfo.userInfo.Password, "<DESKEY>", "<DESKEY>") : string.Empty, RememberPassword = GloabInfo.userInfo.RememberPassword, AutoLogin = GloabInfo.userInfo.AutoLogin, AvatarPath = GloabInfo.userInfo.AvatarPath });

                                MainWindow mainWindow = new MainWindow();
                                // Closing an owner window in WPF also closes its owned windows, so
                                // this window is hidden rather than closed.
                                mainWindow.Owner = this;
                                mainWindow.Icon = this.Icon;
                                mainWindow.Show();
                                UpdateMsg(LoginState.LoginSuccess);
                                this.Hide();
                            });
                        }
                    }
                    else
                    {
                        UpdateMsg(LoginState.NetWorkError);
                    }
                }).ContinueWith(t =>
                {
                    AggregateException aggregateException = t.Exception;
                    if (aggregateException != null)
                    {
                        LogHelper.SaveLog("Function:LoginButton_Click;Exception:" + aggregateException.ToString());
                        UpdateMsg(LoginState.NetWorkError);
                    }
                });
                Thread.Sleep(100);
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 忘记密码或注册
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The hyperlink's Name selects the configuration key, and the URL opens through the
            // shell. Names without a case are ignored.
            Hyperlink hl = sender as Hyperlink;
            switch (hl.Name)
            {
                case "HLink_findpwd":
                    Process.Start(new ProcessStartInfo(ApiUrlConfigHelper.GetApiUrlValue("findpwd")));
                    break;
                case "HLink_register":
                    Process.Start(new ProcessStartInfo(ApiUrlConfigHelper.GetApiUrlValue("register")));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        ///帐户改变时改变密码栏
        /// </summary>
        private void Accout_TextChanged(object sender, RoutedEventArgs e)
        {
            // Runs on every text change, so typing or selecting a stored name fills its saved
            // fields. If that account has AutoLogin set, a login starts at once.
            if (sender is ComboBox && localAccounts != null)
            {
                ComboBox cmb = sender as ComboBox;
                LoginAccount la = this.localAccounts.FirstOrDefault(u => u.LoginName == cmb.Text);
                if (la != null)
                {
                    this.UserInfoRecord(la);
                    //自动登录
                    if(la?.AutoLogin ?? false)
                    {
                        UpdateMsg(LoginState.Logging);
                        LoginButton_Click(null, null);
                    }
                }
                else
                { // 否则置空密码
                    // For a name with no stored record, the password is cleared and Remember is
                    // unchecked; the AutoLogin box is left unchanged.
                    this.txt_Passwd.Password = "";
                    this.RemPwd.IsChecked = false;
                }
            }
        }

        private void BtnDeleteRecord_Click(object sender, RoutedEventArgs e)
        {
            DelegateUpdate(() =>
            {
                if (MessageBox.Show("是否确认删除此记录？", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The button's DataContext, converted to a string, is taken as the login name.
                    // The record is then removed from both the bound list and local storage.
                    Button btn = sender as Button;
                    string userName = btn.DataContext.ToString();
                    LoginAccount account = localAccounts.FirstOrDefault(u => u.LoginName == userName);

                    localAccounts.Remove(account);
                    RecordHelper.DelAccount(account);
                }
            });
        }


        /// <summary>
        /// 辅导下登录框显示密码的
        /// </summary>
        private void JudgePasswordLength(object sender, RoutedEventArgs e)
        {
            // The holder placeholder is visible only while the password box is empty.
            if (this.txt_Passwd.Password.Length > 0)
                this.holder.Visibility = Visibility.Collapsed;
            else
                this.holder.Visibility = Visibility.Visible;
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Environment.Exit ends the whole process, including any open MainWindow.
            if (MessageBox.Show("您是否要立即退出客户端?", "提示", System.Windows.MessageBoxButton.YesNo)
             == System.Windows.MessageBoxResult.Yes)
                Environment.Exit(0);
        }
        /// <summary>
        /// 在Task线程修改UI控件
        /// </summary>
        /// <param name="action"></param>
        private void DelegateUpdate(Action action)
        {
            try
            {
                // Dispatcher.Invoke is synchronous, so the calling task waits until the action
                // finishes. An exception thrown inside the action is swallowed here and never
                // reaches the task continuation.
                this.Dispatcher.Invoke(action);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// LoginState.Logging is the only state that disables the button. LoginSuccess and any
        /// other unlisted state fall to the default case, which re-enables the button and clears
        /// the message.
        /// </summary>
        private void UpdateMsg(LoginState state)
        {
            DelegateUpdate(() =>
            {
                switch (state)
                {
                    case LoginState.LoginNull:
                        LoginButton.IsEnabled = true;
                        RemindMsg.Text = "帐号或密码不能为空！";
                        break;
                    case LoginState.HasLogged:
                        LoginButton.IsEnabled = true;
                        RemindMsg.Text = "同一账号不能重复登录！";
                        break;
                    case LoginState.Logging:
                        LoginButton.IsEnabled = false;
                        RemindMsg.Text = "正在登录中...";
                        break;
                    case LoginState.NetWorkError:
                        LoginButton.IsEnabled = true;
                        RemindMsg.Text = "网络不佳，请稍候再试！";
                        break;
                    case LoginState.LoginError:
                        LoginButton.IsEnabled = true;
                        RemindMsg.Text = "帐号或密码错误！";
                        break;
                    case LoginState.InvalidRole:
                        LoginButton.IsEnabled = true;
                        RemindMsg.Text = "康复云ICF平台客户端，仅限康复师或用户账号才能登录！";
                        break;
                    default:
                        LoginButton.IsEnabled = true;
                        RemindMsg.Text = "";
                        break;
                }
            });
        }

        /// <summary>
        /// 得到用户记录
        /// </summary>
        /// <param name="userinfo"></param>
        private void UserInfoRecord(LoginAccount userinfo)
        {
            // Any exception, including one from the first decryption, skips every assignment that
            // follows, leaving the password box and both checkboxes unchanged.
            try
            {
                string deUserName = CryptHelper.DESDecrypt(userinfo.Password, "<DESKEY>", "<DESKEY>");
                // Decrypts with the same fixed key and IV that SaveAccount used to encrypt.
                this.txt_Passwd.Password = userinfo.RememberPassword ? CryptHelper.DESDecrypt(userinfo.Password, "<DESKEY>", "<DESKEY>") : "";
                this.RemPwd.IsChecked = userinfo?.RememberPassword ?? false;
                this.AutoLogin.IsChecked = userinfo?.AutoLogin ?? false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 更新本地账户状态
        /// </summary>
        public void UpdateLocalAccounts()
        {
            try
            {
                // Replaces the field, so the view source must be pointed at the new collection
                // next.
                localAccounts = RecordHelper.GetAllLocalAccountCollection();
                CollectionViewSource userViewSource = (CollectionViewSource)this.FindResource("ListUserInfoViewSource");

                userViewSource.Source = localAccounts;

                //获取到最后登陆的本地用户, 并在登陆框显示
                UserInfoRecord(localAccounts[0]);
            }
            catch (Exception)
            {
            }
        }

        private void UpdateItems()
        {
            // Reading t.Exception marks any failure of SyncLocalItems as observed; nothing else is
            // done with it.
            Task.Factory.StartNew(SyncLocalItems).ContinueWith(t =>
            {
                AggregateException aggregateException = t.Exception;
            });
            // The calling thread pauses 100 ms and forces a full collection after each task is
            // started.
            Thread.Sleep(100);
            GC.Collect();
            GC.WaitForPendingFinalizers();

            //由于bin\\Citrix\\Applets\\UD3221.png 和 bin\\Citrix\\Applets\\UD3222.png 默认采用的http访问，带s 使用https访问
            Task.Factory.StartNew(() =>
            {
                // The request only opens and closes the response stream. Its body is discarded and
                // all errors are ignored.
                string url = "https://portal.example/Citrix/DesktopWeb/media/CitrixXenApp.png";
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.AllowAutoRedirect = true;
                    request.CookieContainer = new CookieContainer();
                    request.ServicePoint.Expect100Continue = false;
                    request.Method = "GET";
                    request.KeepAlive = true;
                    request.ContentType = "image/*";
                    using (HttpWebResponse webresponse = request.GetResponse() as HttpWebResponse)
                    {
                        using (System.IO.Stream s = webresponse.GetResponseStream())
                        {
                        }
                    }
                }
                catch
                {
                }
            }).ContinueWith(t =>
            {
                AggregateException aggregateException = t.Exception;
            });
            Thread.Sleep(100);
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// SyncLocalItems发出的通知：本地项目列表已更新
        /// </summary>
        public const string LocalItemsSynced = "LocalItemsSynced";

        /// <summary>
        /// 同步课程、评估、康复项目列表及服务端版本，并缓存缩略图；获取失败的列表保持不变
        /// </summary>
        private void SyncLocalItems()
        {
            List<DtoOutCourse> courses = GetServerList<DtoOutCourse>("courselist");
            if (courses != null) RecordHelper.SaveCourseItems(courses);
            List<CourseVersion> courseVersions = GetServerList<CourseVersion>("courseversion");
            if (courseVersions != null) RecordHelper.SaveCourseServerVersion(courseVersions);

            List<DtoOutAssessment> assessments = GetServerList<DtoOutAssessment>("assessmentlist");
            if (assessments != null) RecordHelper.SaveAssessmentItems(assessments);
            List<AssessmentVersion> assessmentVersions = GetServerList<AssessmentVersion>("assessmentversion");
            if (assessmentVersions != null) RecordHelper.SaveAssessmentServerVersion(assessmentVersions);

            List<DtoRehabilitation> rehabs = GetServerList<DtoRehabilitation>("rehabilitationlist");
            if (rehabs != null) RecordHelper.SaveRehabilitationItems(rehabs);
            List<RehabilitationVersion> rehabVersions = GetServerList<RehabilitationVersion>("rehabilitationversion");
            if (rehabVersions != null) RecordHelper.SaveRehabilitationServerVersion(rehabVersions);

            try
            {
                RecordHelper.SaveCourseThumbnails(RecordHelper.GetCourseItems());
                RecordHelper.SaveAssessmentThumbnails(RecordHelper.GetAssessmentItems());
                RecordHelper.SaveRehabilitationThumbnails(RecordHelper.GetRehabilitationItems());
            }
            catch (Exception ex)
            {
                LogHelper.SaveLog("Function:SyncLocalItems;Exception:" + ex.ToString());
            }
            Messenger.Default.Send(new NotificationMessage(LocalItemsSynced));
        }

        /// <summary>
        /// 获取服务端列表（地址后接Token），失败时返回null
        /// </summary>
        private static List<T> GetServerList<T>(string key)
        {
            string json = WebHelper.Get(ApiUrlConfigHelper.GetApiUrlValue(key) + GloabInfo.Token);
            try
            {
                return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<List<T>>(json);
            }
            catch (JsonException ex)
            {
                LogHelper.SaveLog("Function:GetServerList;Key:" + key + ";Exception:" + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// 互斥窗体
        /// </summary>
        /// <param name="windowName"></param>
        /// <param name="strMsg"></param>
        /// <param name="hwnd"></param>
        public void SendMessage(string windowName, string strMsg, IntPtr hwnd)
        {
            try
            {
                // A null message or a zero handle sends nothing.
                if (strMsg == null)
                    return;

                if (hwnd != IntPtr.Zero)
                {
                    CopyDataStruct cds;
                    cds.dwData = IntPtr.Zero;
                    cds.lpData = strMsg;
                    // The byte count uses Encoding.Default and adds 1 for the terminator. For
                    // example, "ask: 0" is six ANSI bytes, giving cbData = 7.
                    cds.cbData = Encoding.Default.GetBytes(strMsg).Length + 1;
                    int WM_COPYDATA = 0x004A;
                    SendMessage(hwnd, WM_COPYDATA, 0, ref cds);
                }
            }
            catch (Exception)
            {
            }
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The hook can only be installed once the HWND exists, which is why it is done here.
            // Without it, WndProc never sees WM_COPYDATA.
            HwndSource src = PresentationSource.FromVisual(this) as HwndSource;
            if (src != null)
            {
                src.AddHook(WndProc);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            int WM_COPYDATA = 0x004A;
            if (msg == WM_COPYDATA)//这个消息是WIN32消息，系统定义的常量
            {
                // Every WM_COPYDATA counts as one response, whatever its content, including this
                // window's own "ask".
                InterprocessCommunication.ResponseNum++;
                CopyDataStruct mycds = (CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(CopyDataStruct));
                string s = mycds.lpData;

                // For a reply such as "answer:Alice" with login name "alice", Split gives "Alice",
                // and the case-insensitive compare returns 0, which sets the flag. A name
                // containing ':' keeps only the part before it. Because the flag is or-ed, it
                // stays set until the next login resets it. handled is left false, so default
                // processing still runs.
                if (s.StartsWith("answer:"))
                {
                    string loginname = s.Split(':')[1];
                    InterprocessCommunication.HasCurAccountLogged |= string.Compare(loginname, GloabInfo.userInfo?.LoginName.ToLower(), true) == 0;
                }
            }

            return hwnd;
        }

        private void ResetUpdateExt()
        {
            try
            {
                // If the version request or deserialization fails, including a null version
                // object, the catch below swallows it and loading continues normally.
                string moduleName = Process.GetCurrentProcess().MainModule.ModuleName;
                string directory = Path.Combine(Environment.CurrentDirectory, "UpdateExe");

                //固化当时的版本
                string responseversion = WebHelper.Get(ApiUrlConfigHelper.GetApiUrlValue("clientVersion"));
                TVersion NewestVersion = JsonConvert.DeserializeObject<TVersion>(responseversion);

                //启动方式为寄存启动
                if (Directory.Exists(directory) && NewestVersion.VersionNumber == "1.0.4.18")
                {
                    string script = "\"" + AppDomain.CurrentDomain.BaseDirectory + "Script/move.vbs" + "\"";
                    string args1 = "\"" + directory + "\"";
                    string args2 = "\"" + Environment.CurrentDirectory + "\"";
                    string args3 = "\"" + moduleName + "\"";
                    string args4 = "\"" + moduleName + "\"";
                    string arg = script + " " + args1 + " " + args2 + " " + args3 + " " + args4;
                    Process.Start("wscript.exe", arg);
                    Environment.Exit(0);
                }
            }
            catch
            { }
        }
        private void CheckUpdate()
        {
            String result = "";
            try
            {
                // Any difference in the version strings starts the updater, not only a newer
                // server version. When both sides are null, the null-conditional comparison treats
                // them as equal.
                localVersion = VersionHelper.GetLoacalVersion();
                result = WebHelper.Get(ApiUrlConfigHelper.GetApiUrlValue("clientVersion"));

                // An empty reply shows a network message and returns without exiting, so login can
                // still be attempted.
                if (result == null || result == "")
                {
                    DelegateUpdate(() =>
                    {
                        this.RemindMsg.Visibility = System.Windows.Visibility.Visible;
                        this.RemindMsg.Text = "您的网络不佳！";
                    });
                    return;
                }

                serverVersion = JsonConvert.DeserializeObject<TVersion>(result);

                if (localVersion?.VersionNumber != serverVersion?.VersionNumber)
                {
                    // Update.exe is started from the application base directory with a fixed
                    // argument and no window, and this process exits immediately after.
                    Process p = new Process();
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.FileName = "Update.exe";
                    p.StartInfo.LoadUserProfile = true;
                    p.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    p.StartInfo.Arguments = "velmerel";
                    p.Start();
                    Environment.Exit(0);
                }
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// 在桌面上创建快捷方式
        /// </summary>
        public static void CreateShortcutOnDesktop(string shortcutName, string targetPath, string description = null, string iconLocation = null)
        {
            //得到桌面文件夹路径
            string homePath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // Places the shortcut in the current user's Desktop folder.
            CreateShortcut(homePath, shortcutName, targetPath, description, iconLocation);
        }

        /// <summary>
        /// 创建快捷方式
        /// </summary>
        /// <param name="directory">快捷方式所在的文件夹</param>
        /// <param name="shortcutName">快捷方式名</param>
        /// <param name="targetPath">目标路径</param>
        /// <param name="description">描述</param>
        /// <param name="iconLocation">图标路径，格式为"可执行文件或DLL路径, 图标编号"</param>
        private static void CreateShortcut(string directory, string shortcutName, string targetPath, string description = null, string iconLocation = null)
        {
            // The target folder is created first, because the shortcut file is written into it.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            string shortcutPath = Path.Combine(directory, string.Format("{0}.lnk", shortcutName));
            // Creating the shortcut object with WSH loads an existing .lnk of the same name if one
            // exists, and Save writes the shortcut file back to that path.
            WshShell shell = new WshShell();
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);
            shortcut.TargetPath = targetPath;                           //目标文件 
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);//目标文件夹 
            shortcut.WindowStyle = 1;                                     //目标应用程序的窗口状态分为普通、最大化、最小化【数值分别为1、3、7】 
            shortcut.Description = description;
            // A blank icon location falls back to the target file's own icon.
            shortcut.IconLocation = string.IsNullOrWhiteSpace(iconLocation) ? targetPath : iconLocation;//图标路径 
            shortcut.Save();
        }

        /// <summary>
        /// 回车登录
        /// </summary>
        private void LoginEventKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter starts the same login path as the button, with null sender and arguments.
            switch (e.Key)
            {
                case Key.Enter:
                    LoginButton_Click(null, null);
                    break;
            }
        }
    }
}
