/*
 * Tests the upload window's tree of check boxes and its filter by sent date. UploadList gives an
 * account on an OutlookHost the requested sent mail and sorts the Sent Items newest first. It
 * wraps them in a single account UploadMailModel whose children refer to mail by their 1-based
 * item index, then puts that model into a KnowledgeUploadViewModel. UploadMailModel.AllowChecked
 * is static and shared, so a test that turns it off restores it, and Filter waits until the filter
 * turns it back on before any assertion runs.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookStandIn;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xunit;
using ZenveRo.Function;
using ZenveRo.Models;
using ZenveRo.ViewModels;

namespace ZenveRo.Tests
{
    /// <summary>
    /// The upload list's check boxes (UploadMailModel) and the date filter of the upload window.
    /// </summary>
    public class UploadMailTests
    {
        /// <summary>
        /// Read once, so every mail date and filter date in a run fall on the same day.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;

        /// <summary>
        /// An account's sent mail as KnowledgeViewModel.LoadUploadMailList lists it: newest first.
        /// </summary>
        private static KnowledgeUploadViewModel UploadList(params int[] aDaysAgo)
        {
            var host = new OutlookHost();
            GlobalHelper.CurrentOutlook.OutlookApplication = host;
            var account = host.AddAccount("Ann", "ann@example.com");
            foreach (var days in aDaysAgo)
            {
                // Each mail is dated the given number of days before today.
                account.AddSentMail("Sent " + days + " days ago", "body", Today.AddDays(-days), "Bob");
            }
            Items items = account.DeliveryStore.GetDefaultFolder(OlDefaultFolders.olFolderSentMail).Items;
            // Sorting ReceivedTime descending makes child i the i-th newest mail; for example
            // UploadList(10, 0, 1) gives item 1 from today, item 2 from yesterday and item 3 from
            // ten days ago.
            items.Sort("[ReceivedTime]", true);
            var uploadAccount = new UploadMailModel(account.SmtpAddress, UploadMailType.Account, items);
            // Items is 1-based, so the loop runs from 1 to Count and each child stores the index
            // of its item.
            for (var i = 1; i <= items.Count; i++)
            {
                uploadAccount.Children.Add(new UploadMailModel(UploadMailType.MailItem, uploadAccount, i));
            }
            return new KnowledgeUploadViewModel
            {
                UploadMailList = new ObservableCollection<UploadMailModel> { uploadAccount },
                AccountMailItemList = new Dictionary<string, Items> { [account.SmtpAddress] = items }
            };
        }

        [Fact]
        public void CheckingAnAccountOrItsMailKeepsBothInStep()
        {
            var account = UploadList(1, 2).UploadMailList[0];

            // Checking the account sets every child to checked.
            account.IsChecked = true;
            Assert.All(account.Children, mail => Assert.True(mail.IsChecked));

            account.Children[0].IsChecked = false;
            // When the children differ, the account's three-state IsChecked becomes null;
            // CheckedChildrenIndexList holds item indexes, here 2 for the second child.
            Assert.Null(account.IsChecked);
            Assert.Equal(new[] { 2 }, account.CheckedChildrenIndexList);

            account.Children[0].IsChecked = true;
            Assert.True(account.IsChecked);
        }

        [Fact]
        public void WithCheckingHeldTheAccountWaitsForUpdateParentChecked()
        {
            var account = UploadList(1, 2).UploadMailList[0];
            try
            {
                // With AllowChecked false, a child's change is not passed up, so the account stays
                // false until UpdateParentChecked recomputes it from the children.
                UploadMailModel.AllowChecked = false;
                account.Children[1].IsChecked = true;
                Assert.False(account.IsChecked);

                account.UpdateParentChecked();
                Assert.Null(account.IsChecked);
            }
            finally
            {
                // AllowChecked is static and shared by every test, so it is restored even when an
                // assertion fails.
                UploadMailModel.AllowChecked = true;
            }
        }

        private static async Task Filter(KnowledgeUploadViewModel aViewModel, DateTime aStartDate)
        {
            // RunContinuationsAsynchronously keeps the awaiting test from resuming inside the
            // event handler.
            var closed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            aViewModel.CloseProgressEvent += () =>
            {
                closed.TrySetResult(true);
                return Task.CompletedTask;
            };
            aViewModel.FilterEmailFromSentOn(aStartDate);
            // The test fails if CloseProgressEvent is not raised within ten seconds.
            Assert.Same(closed.Task, await Task.WhenAny(closed.Task, Task.Delay(10000)));
            // the filter's last step, after closing its progress
            for (var i = 0; i < 1000 && !UploadMailModel.AllowChecked; i++)
            {
                // Polls every 10 ms, for about ten seconds at most, until AllowChecked is true
                // again.
                await Task.Delay(10);
            }
        }

        [Fact]
        public async Task FilterChecksOnlyTheMailSentSinceTheDate()
        {
            var viewModel = UploadList(10, 0, 1);
            var account = viewModel.UploadMailList[0];
            // Item 3, the mail from ten days ago, is checked beforehand, so the result shows that
            // the filter also unchecks mail older than the start date.
            account.Children[2].IsChecked = true;

            // Two days back keeps the mail from today and yesterday, items 1 and 2, and leaves
            // item 3 out, so the account ends up mixed.
            await Filter(viewModel, Today.AddDays(-2));

            Assert.Equal(new[] { 1, 2 }, account.CheckedChildrenIndexList);
            Assert.Null(account.IsChecked);
            Assert.True(UploadMailModel.AllowChecked);
        }

        [Fact]
        public async Task CanceledFilterLeavesNothingCheckedAndCheckingOn()
        {
            var viewModel = UploadList(0, 1);
            var account = viewModel.UploadMailList[0];
            account.IsChecked = true;
            // An UpdateProgressEvent handler that answers true cancels the filter; the mail
            // checked before is then unchecked as well.
            viewModel.UpdateProgressEvent += () => Task.FromResult(true);

            await Filter(viewModel, Today.AddDays(-2));

            Assert.Empty(account.CheckedChildrenIndexList);
            Assert.True(UploadMailModel.AllowChecked);
        }
    }
}
