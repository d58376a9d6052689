/*
 * Forms a two-level tree for choosing sent mail to upload. An account node holds the Outlook Items
 * of its sent mail, and each mail node refers to one of those items by index, sharing its parent's
 * address and Items. IsChecked drives the tri-state checking: setting a node pushes a definite
 * value down to all its children, then the parent recounts to checked, unchecked or undetermined.
 * With the static AllowChecked switch off, children can be set without each one recounting the
 * parent, and UpdateParentChecked can be called once afterwards.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using Microsoft.Office.Interop.Outlook;

namespace ZenveRo.Models
{
    internal enum UploadMailType
    {
        Account,
        MailItem
    }

    /// <summary>
    /// A node of the upload list: an account with its sent mail, or one sent mail (its index in the account's items).
    /// Checking an account checks its mail; checking mail updates its account, unless AllowChecked is off.
    /// </summary>
    internal class UploadMailModel : ViewModelBase
    {
        /// <summary>
        /// Static, so it affects every node of every tree at once.
        /// </summary>
        public static bool AllowChecked = true;

        public string SmtpAddress { get; }
        public UploadMailType Type { get; }
        public Items ItemList { get; }
        public UploadMailModel Parent { get; }
        /// <summary>
        /// Passed to ItemList unchanged, so it must follow that collection's indexing.
        /// </summary>
        public int ChildrenIndex { get; }
        public ObservableCollection<UploadMailModel> Children { get; } = new ObservableCollection<UploadMailModel>();

        public UploadMailModel(string aSmtpAddress, UploadMailType aType, Items aItemList)
        {
            SmtpAddress = aSmtpAddress;
            Type = aType;
            ItemList = aItemList;
        }

        public UploadMailModel(UploadMailType aType, UploadMailModel aParent, int aChildrenIndex)
        {
            Type = aType;
            Parent = aParent;
            SmtpAddress = aParent.SmtpAddress;
            ItemList = aParent.ItemList;
            ChildrenIndex = aChildrenIndex;
        }

        /// <summary>
        /// Looked up in ItemList on every read, not cached; account nodes give null.
        /// </summary>
        public dynamic Item => Type == UploadMailType.MailItem ? ItemList[ChildrenIndex] : null;

        public string Title
        {
            get
            {
                try
                {
                    if (Type == UploadMailType.Account)
                    {
                        return SmtpAddress;
                    }
                    dynamic item = Item;
                    // The sent time as year-month-day hours:minutes, two spaces, then the subject;
                    // a failed lookup gives an empty title.
                    return $"{item.SentOn:yyyy-MM-dd HH:mm}  {item.Subject}";
                }
                catch
                {
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Indexes of the children checked true; undetermined children are left out.
        /// </summary>
        public List<int> CheckedChildrenIndexList => Children.Where(child => child.IsChecked == true).Select(child => child.ChildrenIndex).ToList();

        private bool? _IsChecked = false;
        public bool? IsChecked
        {
            get => _IsChecked;
            set => SetIsChecked(value, true, true);
        }

        private void SetIsChecked(bool? aValue, bool aUpdateChildren, bool aUpdateParent)
        {
            // Set returns false when the value is unchanged, which ends the back-and-forth between
            // parent and children.
            if (!Set(ref _IsChecked, aValue, nameof(IsChecked)))
            {
                return;
            }
            // Null is never pushed down: the undetermined state comes only from the recount, and
            // the children keep their own states.
            if (aUpdateChildren && aValue.HasValue)
            {
                foreach (var child in Children)
                {
                    // Children update their own children but not the parent, which is the node
                    // being set already.
                    child.SetIsChecked(aValue, true, false);
                }
            }
            if (aUpdateParent && AllowChecked)
            {
                Parent?.UpdateParentChecked();
            }
        }

        /// <summary>
        /// Checked when all its mail is, unchecked when none is, else undetermined.
        /// </summary>
        public void UpdateParentChecked()
        {
            int checkedCount = Children.Count(child => child.IsChecked == true);
            // For example, 3 children with 2 checked give null, 3 of 3 give true, and 0 give
            // false, as does a node with no children. The change is then passed upward without
            // touching the children.
            SetIsChecked(checkedCount == 0 ? false : checkedCount == Children.Count ? true : (bool?)null, false, true);
        }
    }
}
