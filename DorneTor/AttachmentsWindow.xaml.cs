/*
 * Lets the user pick a person from a filterable combo box and, based on that person's age,
 * switches the visible option controls between an adult set and a child set. The constructor
 * creates the view model, binds it as DataContext and subscribes to PageState messages, so an
 * Operate_Ste message closes the window. Typing filters the view model's user list by real name. A
 * selection change clears every flag in the three group lists, then sets the training and
 * comprehensive versions from the person's age.
 */
using GalaSoft.MvvmLight.Messaging;
using DortaLia.Common.Enums;
using DorneTor.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DortaLia.Common.Model;
using DortaLia.Common.Helper;
namespace DorneTor
{
    /// <summary>
    /// Interaction logic for AttachmentsWindow.xaml
    /// </summary>
    public partial class AttachmentsWindow : Window
    {
        private AttachmentsViewModel data;
      
        public AttachmentsWindow()
        {
            InitializeComponent();
            data = new AttachmentsViewModel();
            this.DataContext = data;
            // The window is the recipient, so any PageState broadcast through the default
            // messenger reaches ReceiveMessageBox.
            Messenger.Default.Register<PageState>(this, ReceiveMessageBox);

        }

        private void ReceiveMessageBox(PageState msg)
        {
            switch (msg)
            {
                case PageState.Operate_Ste: Close(); break;
                default: break;
            }
        }
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void comboBox1_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Contains is case-sensitive, and an empty trimmed text matches every name, which
                // restores the full list.
                var result = data.UserList.FindAll(t => t.RealName.Contains(UserListCombox.Text.Trim()));

                // When nothing matches, the previous ItemsSource and drop-down state stay
                // unchanged.
                if (result != null && result.Count > 0)
                {
                    UserListCombox.ItemsSource = result;
                    UserListCombox.IsDropDownOpen = true;
                }
            }
            catch (Exception)
            { }
        }

        private void ChangeSelectedStudent(object sender, SelectionChangedEventArgs e)
        {
            // The flags are cleared before the null check, so clearing the selection still resets
            // all three lists.
            for (int i = 0; i < data.ComprehensiveGroupItemList.Count; i++)
            {
                data.ComprehensiveGroupItemList[i] = false;
            }
            for (int i = 0; i < data.AssessmentGroupItemList.Count; i++)
            {
                data.AssessmentGroupItemList[i] = false;
            }
            for (int i = 0; i < data.TrainingGroupItemList.Count; i++)
            {
                data.TrainingGroupItemList[i] = false;
            }
            var user = this.UserListCombox.SelectedItem as LoginAccount;
            if (user == null)
            {
                return;
            }
            // Birthday is a string parsed with DateTime.Parse. An age of 18 or more gives version
            // 0 and shows the adult controls; an age of 17 gives version 1 and shows the child
            // controls.
            if (AgeHelper.GetAgeYear(DateTime.Parse(user.Birthday), DateTime.Now) >= 18)
            {
                data.TrainingVersion = 0;
                data.ComprehensiveVersion = 0;
                youngCB.Visibility = Visibility.Collapsed;
                youngTraining.Visibility = Visibility.Collapsed;
                ChildrenLanguage.Visibility = Visibility.Collapsed;
                oldCB.Visibility = Visibility.Visible;
                oldTraining.Visibility = Visibility.Visible;
                AdultLanguage.Visibility = Visibility.Visible;

            }
            else
            {
                data.TrainingVersion = 1;
                data.ComprehensiveVersion = 1;
                youngCB.Visibility = Visibility.Visible;
                youngTraining.Visibility = Visibility.Visible;
                ChildrenLanguage.Visibility = Visibility.Visible;
                oldCB.Visibility = Visibility.Collapsed;
                oldTraining.Visibility = Visibility.Collapsed;
                AdultLanguage.Visibility = Visibility.Collapsed;
            }

        }

        private void PageLoaded(object sender, RoutedEventArgs e)
        {
            // Selects the first entry of the combo box when the window loads.
            this.UserListCombox.SelectedIndex = 0;
        }

       

    }
}
