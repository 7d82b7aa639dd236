/*
 * Empty view model whose constructor only calls the base constructor.
 */
using Mailroom.ViewModels;
using Mailroom.Core.Models.System;
using Mailroom.Core.Services.Data;
namespace Mailroom.ViewModels
{ 
    public class MainViewModel : BaseViewModel
    {
        public MainViewModel() : base()
        {
        }
    }
}
