/*
 * Two view-model bases. BlankViewModel raises PropertyChanged only when a setter's value actually
 * changes. BaseViewModel adds message helpers that send each notification to the UI thread through
 * ForceMainThreadAction, so service callbacks running on worker threads can report their results.
 */
using Mailroom.Core.Models.System;
using Mailroom.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Mailroom.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged for the views.
    /// </summary>
    public class BlankViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses object.Equals, so two nulls count as equal and setting the same value raises
            // nothing.
            if (Equals(storage, value))
            {
                return;
            }

            storage = value;
            // The property name comes from CallerMemberName, so a call inside a property setter
            // names that property.
            OnPropertyChanged(propertyName);
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Base of the program's view models: shows messages through WindowsNotificationService and
    /// runs actions on the UI thread.
    /// </summary>
    public class BaseViewModel : BlankViewModel
    {
        public void ShowMessage(ApiErrorMessage message)
        {
            ForceMainThreadAction(() => WindowsNotificationService.ShowMessage(message));
        }

        public void ShowMessages(List<ApiErrorMessage> messages)
        {
            ForceMainThreadAction(() => WindowsNotificationService.ShowMessages(messages));
        }

        public void ShowException(Exception ex)
        {
            ForceMainThreadAction(() => WindowsNotificationService.ShowException(ex));
        }

        public void ShowDirtyWarningAlert(object context, Action success, Action unsuccess)
        {
            // Called directly, not through ForceMainThreadAction, so it runs on the caller's
            // thread.
            WindowsNotificationService.ShowDirtyWarningAlert(context, success, unsuccess);
        }

        public void ForceMainThreadAction(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            // With no application or dispatcher, or already on the UI thread, the action runs
            // inline; otherwise Invoke blocks the caller until the UI thread has run it.
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }
    }
}
