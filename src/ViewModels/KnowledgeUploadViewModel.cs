/*
 * Lets the user pick which mails to upload, grouped by account, and can auto-check the mails sent
 * on or after a given date. UploadMailList holds the account rows and their child mail rows, while
 * AccountMailItemList maps each account's SMTP address to its Outlook Items, indexed by each
 * child's ChildrenIndex. The constructor sets the ribbon feature and then builds the registry
 * config path from it. MailItemWithFolder pairs a folder name with its Outlook Items.
 */
using AIService.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ZenveRo.Models;
using ZenveRo.Views;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

namespace ZenveRo.ViewModels
{
    internal class KnowledgeUploadViewModel : AppViewModel, IRegistryBase
    {
        public Dictionary<string, Microsoft.Office.Interop.Outlook.Items> AccountMailItemList;
        #region ViewValue
        private ObservableCollection<UploadMailModel> _UploadMailList;
        public ObservableCollection<UploadMailModel> UploadMailList { get { return _UploadMailList; } set { Set(ref _UploadMailList, value); } }
        private string _PreviewText;
        /// <summary>
        /// PreviewVisibility is re-raised only when Set reports that the text actually changed.
        /// </summary>
        public string PreviewText { get => _PreviewText; set { if (Set(ref _PreviewText, value)) RaisePropertyChanged(nameof(PreviewVisibility)); } }
        public Visibility PreviewVisibility
        {
            get
            {
                return string.IsNullOrEmpty(PreviewText) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        #endregion

        #region Config

        public KnowledgeUploadViewModel()
        {
            try
            {
                Feature = Function.RibbonHelper.RibbonFeature.BtnKnowledgeUpload;
                InitializeConfig();
            }
            catch { }

        }
        public string RegConfigPath { get; set; }

        public void SetRegConfigPath()
        {
            if (Function.GlobalHelper.CurrentRegistry != null)
            {
                // The feature name is appended directly to the registry window path with no
                // separator; if no registry is current, RegConfigPath stays null.
                RegConfigPath = Function.GlobalHelper.CurrentRegistry.RegistryWindowPath + Feature.ToString();
            }
        }
        /// <summary>
        /// 读配置
        /// </summary>
        public void InitializeConfig()
        {
            try
            {
                SetRegConfigPath();
            }
            catch { }
        }
        /// <summary>
        /// 保存配置
        /// </summary>
        public void SaveConfig()
        {
        }
        #endregion


        /// <summary>
        /// Runs under a marquee progress display that the user can cancel, and callers cannot await
        /// it.
        /// </summary>
        public async void FilterEmailFromSentOn(DateTime aStartDate)
        {
            try
            {
                var uploadMailList = UploadMailList;
                await OnShowProgressAsync(new ProgressArgs() { IsMarquee = true, TipProgressAction = "ProgressSelectMail" });
                await Task.Delay(1000);
                bool isCanceled = false;
                foreach (var uploadAccount in uploadMailList)
                {
                    uploadAccount.IsChecked = false;
                    // A missing SMTP key throws here, and the outer catch then ends the whole
                    // pass.
                    var itemList = AccountMailItemList[uploadAccount.SmtpAddress];
                    // The static AllowChecked flag stays off while children are checked and is
                    // turned back on after each account.
                    UploadMailModel.AllowChecked = false;
                    
                    foreach (var uploadMailItem in uploadAccount.Children)
                    {
                        if (await OnUpdateProgressAsync())
                        {
                            isCanceled = true;
                            break;
                        }
                        try
                        {
                            dynamic mailItem = itemList[uploadMailItem.ChildrenIndex];
                            var sendDate = mailItem.SentOn;
                            // Items with a SentOn year before 2000 are skipped but do not end the
                            // scan.
                            if (sendDate.Year < 2000) continue;
                            if (sendDate >= aStartDate)
                            {
                                uploadMailItem.IsChecked = true;
                            }
                            else
                            {
                                // The first item older than the start date ends this account's
                                // scan, so the result is only complete if children are ordered
                                // newest first.
                                break;
                            }
                        }
                        catch { }
                    }
                    // On cancel, the current account's parent check state is left as it was.
                    if (isCanceled) break;
                    uploadAccount.UpdateParentChecked();
                    UploadMailModel.AllowChecked = true;
                }
            }
            catch { }

            await OnCloseProgress();
            // Restores the flag even after a cancel or an exception.
            UploadMailModel.AllowChecked = true;
        }
        
    }
    internal class MailItemWithFolder
    {
        public string FolderName { get; private set; }
        public Microsoft.Office.Interop.Outlook.Items ItemList { get; private set; }
        public MailItemWithFolder(string aFolderName, Microsoft.Office.Interop.Outlook.Items aItemList)
        {
            FolderName = aFolderName;
            ItemList = aItemList;
        }
    }

}
