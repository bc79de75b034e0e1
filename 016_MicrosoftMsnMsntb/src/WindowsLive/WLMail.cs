/*
 * Fills the flyout's list with one row per message of the Windows Live mail object and scrolls
 * that list with the mouse wheel. ShowMail rebuilds every row from scratch on each call. The wheel
 * handler passes scaled wheel input to a MouseWheelHandler bound to the same list. Dispose only
 * empties the list.
 */
namespace Microsoft.Msn.Msntb
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Msn.Msntb.ObsidianCommon;
    using Microsoft.Msn.Msntb.ObsidianCommon.WindowsLive;

    /// <summary>
    /// The content of the mail flyout: the inbox messages of the signed-in user, newest first as
    /// the mail object lists them, or a line saying there is no mail to show.
    /// </summary>
    internal class WLMail : UserControl, IDisposable
    {
        private ListBox mailList = new ListBox();
        private TextBlock noMail = new TextBlock();
        private MouseWheelHandler mouseWheelHandler;

        internal WLMail(IDictionary<string, string> buttonState)
        {
            this.mailList.Name = "mailList";
            this.noMail.Name = "noMail";
            this.noMail.Visibility = Visibility.Collapsed;
            // Both children sit in the grid's single cell, so the no-mail text overlaps the list.
            // The list has already been cleared whenever ShowMail makes that text visible.
            Grid content = new Grid();
            content.Children.Add(this.mailList);
            content.Children.Add(this.noMail);
            this.Content = content;
            this.mouseWheelHandler = new MouseWheelHandler(this.mailList);
        }

        internal void ShowMail(IDictionary<string, string> buttonState)
        {
            // Clearing first keeps a repeated call from appending the same messages again, and
            // leaves no old rows behind in the empty case.
            this.mailList.Items.Clear();
            WLMailContent mail = WLMailHelper.Instance.GetWLMailContent();
            // A missing mail object and an inbox with no messages get the same text.
            if (mail == null || mail.Messages.Count == 0)
            {
                this.noMail.Text = AppStrings.Instance.GetString("NotAvailable");
                this.noMail.Visibility = Visibility.Visible;
                return;
            }

            this.noMail.Visibility = Visibility.Collapsed;
            foreach (WLMailMessage message in mail.Messages)
            {
                MailListItem item = new MailListItem();
                item.MailSender.Text = message.Sender;
                item.MailDate.Text = message.Date;
                item.MailSubject.Text = message.Subject;
                item.MailNew.Visibility = message.IsNew ? Visibility.Visible : Visibility.Collapsed;
                item.MailPri.Visibility = message.IsHighPriority ? Visibility.Visible : Visibility.Collapsed;
                item.MailAttach.Visibility = message.HasAttachment ? Visibility.Visible : Visibility.Collapsed;
                // Screen readers get sender and subject joined by a comma, since the row itself
                // holds several separate text parts.
                item.AutomationName = message.Sender + ", " + message.Subject;
                this.mailList.Items.Add(item);
            }
        }

        internal void MouseWheelEventHandler(object source, Microsoft.Msn.PlatformExtension.MouseWheelEventArgs e)
        {
            // ZDelta is multiplied by App.SystemInformation's wheel scroll multiple before it
            // reaches the handler that scrolls mailList.
            this.mouseWheelHandler.HandleMouseWheelEvent(e.ZDelta * App.SystemInformation.GetMouseWheelScrollMultiple);
        }

        public void Dispose()
        {
            this.mailList.Items.Clear();
        }
    }
}
