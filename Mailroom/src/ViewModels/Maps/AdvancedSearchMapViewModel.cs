using Mailroom.Core.Models.Data.Attach;
using Mailroom.Core.Models.Data.BarCode;
using Mailroom.Core.Models.Data.Mail;
using Mailroom.Core.Services.Data;
using Mailroom.ViewModels.Detail;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mailroom.ViewModels.Maps
{
    /// <summary>
    /// The map of a search: every attachment found, with the barcode fields read from it.
    /// </summary>
    public class AdvancedSearchMapViewModel : BaseViewModel
    {
        public class MapRow
        {
            public mAttach Attach { get; set; }
            public mBarcode Barcode { get; set; }
            public string FileName => Attach.FileName;
        }

        public List<MailTypeViewModel> MailTypes { get; }
        public ObservableCollection<MapRow> Rows { get; } = new ObservableCollection<MapRow>();

        public AdvancedSearchMapViewModel(mSearchQuery query, List<MailTypeViewModel> mailTypes)
        {
            MailTypes = mailTypes;
            ServiceProvider.GetService<MailService>().SearchDocumentsForBarcode(query, attaches => ForceMainThreadAction(() =>
            {
                foreach (var attach in attaches)
                {
                    foreach (var barcode in attach.Barcode?.DefaultIfEmpty() ?? new mBarcode[] { null })
                    {
                        Rows.Add(new MapRow { Attach = attach, Barcode = barcode });
                    }
                }
            }), ShowMessages);
        }
    }
}
