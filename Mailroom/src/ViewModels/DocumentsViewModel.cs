/*
 * Defines a page view model that only derives from BaseViewModel and adds no state or behavior.
 */
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using Mailroom.Language;
using Mailroom.ViewModels.Detail;
using Mailroom.Views;
using Mailroom.Views.Dialogs;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Mailroom.ViewModels
{
    public class DocumentsViewModel : BaseViewModel, INotifyPropertyChanged
    {
        public DocumentsViewModel()
        {

        }

    }
}
