/*
 * Code-behind for the dialog that picks sent mail for the knowledge base: the Filter button has
 * the view model filter mail by the picked sent date, selecting a tree node previews a mail item's
 * body, and OK sets a true DialogResult.
 */
using System;
using System.Windows;
using ZenveRo.Function;
using ZenveRo.Models;
using ZenveRo.ViewModels;

namespace ZenveRo.Views
{
    /// <summary>
    /// Chooses the sent mail to upload to the knowledge base.
    /// </summary>
    partial class KnowledgeUploadView : BaseView
    {
        public KnowledgeUploadViewModel DataContextViewModel;

        public KnowledgeUploadView()
        {
            InitializeComponent();
            Feature = RibbonHelper.RibbonFeature.BtnKnowledgeUpload;
            ConfigControlSkipList.Add(PreviewBox);
            DataContextViewModel = new KnowledgeUploadViewModel();
            this.DataContext = DataContextViewModel;
            ShowWindow = true;
        }

        private void BtnFilter_Click(object sender, RoutedEventArgs e)
        {
            // With no date picked, today's date is used.
            DataContextViewModel.FilterEmailFromSentOn(SentOnDate.SelectedDate ?? DateTime.Today);
        }

        private void MailTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                var uploadMail = e.NewValue as UploadMailModel;
                // Only MailItem nodes show a body; any other node, no selection, or an error while
                // reading the body leaves the preview empty.
                DataContextViewModel.PreviewText = uploadMail?.Type == UploadMailType.MailItem ? (string)uploadMail.Item.Body : string.Empty;
            }
            catch
            {
                DataContextViewModel.PreviewText = string.Empty;
            }
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
