/*
 * Shows toast notifications in the bottom-right corner of the main window through the
 * ToastNotifications library, logging each message first through LogHelper. A lazily built
 * Notifier is shared by every method. ShowMessage routes an ApiErrorMessage to the success,
 * information or error toast by severity, and ShowException wraps an exception in such a message.
 * ShowDirtyWarningAlert instead opens a modal yes/no dialog.
 */
using Mailroom.Core.Models.System;
using Mailroom.Helpers;
using Mailroom.ViewModels;
using Mailroom.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using ToastNotifications;
using ToastNotifications.Position;
using Mailroom.Language;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Messages;

namespace Mailroom.Services
{
    public static class WindowsNotificationService
    {
        private static Notifier notifier;

        /// <summary>
        /// One Notifier serves every message until the window it is anchored to closes (the login
        /// window, once signed in); it is then disposed and the next message builds a new one. Its
        /// setup runs on the UI dispatcher because it reads the application's window list.
        /// </summary>
        private static Notifier GetNotifier()
        {
            if (notifier != null) return notifier;
            return notifier = new Notifier(cfg =>
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // Anchors to the window whose DataContext is a ShellViewModel; SingleOrDefault
                    // throws if more than one matches, and the first window in the list is used
                    // when none does.
                    var rootWindow = System.Windows.Application.Current.Windows.OfType<System.Windows.Window>()
                       .SingleOrDefault(x => x.DataContext is ShellViewModel);
                    if (rootWindow == null)
                        rootWindow = System.Windows.Application.Current.Windows[0];
                    rootWindow.Closed += (s, e) => { notifier?.Dispose(); notifier = null; };
                    cfg.PositionProvider = new WindowPositionProvider(
                        parentWindow: rootWindow,
                        corner: Corner.BottomRight,
                        offsetX: 10,
                        offsetY: 10);

                    // Each toast lives three seconds and at most five are shown at once.
                    cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(
                        notificationLifetime: System.TimeSpan.FromSeconds(3),
                        maximumNotificationCount: MaximumNotificationCount.FromCount(5));

                    // Toasts are created on the application's UI dispatcher.
                    cfg.Dispatcher = System.Windows.Application.Current.Dispatcher;
                });
            });
        }
        public static void ShowError(string msg)
        {
            LogHelper.Log(msg);

            // Hovering freezes the toast's lifetime and leaving resumes it, so a message being
            // read is not removed.
            GetNotifier().ShowError(msg, new MessageOptions
            {
                FreezeOnMouseEnter = true,
                UnfreezeOnMouseLeave = true
            });
        }

        public static void ShowInformation(string msg)
        {
            LogHelper.Log(msg);

            GetNotifier().ShowInformation(msg, new MessageOptions
            {
                FreezeOnMouseEnter = true,
                UnfreezeOnMouseLeave = true
            });
        }

        public static void ShowSuccess(string msg)
        {
            LogHelper.Log(msg);
            GetNotifier().ShowSuccess(msg, new MessageOptions
            {
                FreezeOnMouseEnter = true,
                UnfreezeOnMouseLeave = true
            });
        }

        public static void ShowMessage(ApiErrorMessage apiErrorMessage)
        {
            LogHelper.Log(apiErrorMessage);
            // Severities other than the three listed are logged but not shown.
            switch (apiErrorMessage.errorSeverity)
            {
                case ApiResultErrorSeverity.Success: ShowSuccess(apiErrorMessage.errorMessage); break;
                case ApiResultErrorSeverity.Info: ShowInformation(apiErrorMessage.errorMessage); break;
                case ApiResultErrorSeverity.Error: ShowError(apiErrorMessage.errorMessage); break;
                default: break;
            }
        }

        public static void ShowMessages(List<ApiErrorMessage> apiErrorMessages)
        {
            // Shows messages in list order; a null list throws.
            apiErrorMessages.ForEach(error => ShowMessage(error));
        }

        public static void ShowException(Exception ex)
        {
            try
            {
                LogHelper.Log(ex);
                var error = new ApiErrorMessage();
                error.errorSeverity = ApiResultErrorSeverity.Error;
                // The exception becomes an Error-severity message with code 1; the inner
                // exception's message, when present, is appended with no separator, so "A" and "B"
                // show as "AB".
                error.errorCode = 1;
                error.errorMessage = ex.Message;
                if (ex.InnerException != null)
                {
                    error.errorMessage += ex.InnerException.Message;
                }
                ShowMessage(error);
            }
            catch (Exception e)
            {
                // A failure while reporting is logged here instead of being rethrown.
                LogHelper.Log(e);
                return;
            }
        }

        public static void ShowDirtyWarningAlert(object context, Action success, Action unsuccess)
        {
            // Wraps success in the first action and unsuccess in the second action given to
            // YesNoDialog; ShowDialog blocks until the dialog closes.
            var dialog = new YesNoDialog(Resources.msg_elementIsDirtyTitle,
                Resources.msg_elementIsDirtyBody, (() => { success(); }), (() =>
                {
                    unsuccess();
                }));
            dialog.ShowDialog();
        }
    }
}
