/*
 * Backs the detail view of one organization: it wraps the organization model, keeps its contacts
 * in two lists, edits its archive structure and manages its avatar image. Contacts arrive through
 * OrganizationService.GetContactsByOrganization and are wrapped in ContactViewModel objects that
 * call back into EditContact and DeleteContact. ContactsToSearch holds every loaded contact, while
 * Contacts holds what the view shows, and ContactSearch rebuilds Contacts as a filtered copy.
 * Avatar changes go through AvatarService, and each successful upload or delete calls
 * HandleAvatarLoad, which fetches the image again and hands it to PrintAvatar. Service results
 * come back through callbacks, with failures sent to ShowMessages or ShowException.
 */
using Mailroom.Core.Models.Data;
using Mailroom.Core.Models.Data.Contact;
using Mailroom.Core.Models.Data.EntityArchiveStructure;
using Mailroom.Core.Models.Data.Organization;
using Mailroom.Core.Models.System;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using Mailroom.Language;
using Mailroom.ViewModels.Controls;
using Mailroom.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Mailroom.ViewModels.Detail
{
    public class OrganizationViewModel : BaseDetailViewModelWithTag<mOrganization>
    {
        OrganizationService _OrganizationService { get; set; }

        public ObservableCollection<ContactViewModel> Contacts { get; set; }
        private ContactViewModel _SelectedContact { get; set; }

        public ContactViewModel SelectedContact
        {
            get { return this._SelectedContact; }
            set
            {
                this._SelectedContact = value;
                OnPropertyChanged(nameof(SelectedContact));
            }
        }

        /// <summary>
        /// Unfiltered source for ContactSearch, kept in step with Contacts by
        /// AddContactToCollection, DeleteContact and LoadContactsFromOrganization.
        /// </summary>
        public List<ContactViewModel> ContactsToSearch { get; private set; } = new List<ContactViewModel>();
        private string _Contactsearch;

        private ImageSource _avatar { get; set; }

        public ImageSource Avatar
        {
            get { return this._avatar; }
            set
            {
                this._avatar = value;
                OnPropertyChanged(nameof(Avatar));
            }
        }

        /// <summary>
        /// Reads and writes go straight through to the wrapped model, so a change lands in
        /// BaseEntity at once with no separate copy to save.
        /// </summary>
        public string VatNumber
        {
            get { return BaseEntity.VatNumber; }
            set { BaseEntity.VatNumber = value; OnPropertyChanged(nameof(VatNumber)); }
        }

        public RelayCommand Command_SaveContact { get; private set; }        
        public RelayCommand Command_DeleteOrganization { get; private set; }

        public string ContactSearch
        {
            get => this._Contactsearch;
            set
            {
                this._Contactsearch = value;
                Contacts.Clear();

                List<ContactViewModel> BindingContacts;
                // An empty or null search restores the full list. Otherwise a contact is kept if
                // its Designation, tag name or Data contains the text in any case, so "ana"
                // matches a Designation of "Banana".
                if (string.IsNullOrEmpty(ContactSearch))
                {
                    BindingContacts = ContactsToSearch;
                }
                else
                {
                    BindingContacts = ContactsToSearch
                        .Where(o => o.Designation.Contains(ContactSearch, StringComparison.OrdinalIgnoreCase) ||
                                    o.Tag.Name.Contains(ContactSearch, StringComparison.OrdinalIgnoreCase) ||
                                    o.Data.Contains(ContactSearch, StringComparison.OrdinalIgnoreCase)).ToList();
                }
                
                // A new collection is assigned rather than refilled, so it is the property change
                // notification that makes the view pick it up.
                Contacts = new ObservableCollection<ContactViewModel>(BindingContacts);
                OnPropertyChanged(nameof(Contacts));
            }
        }
        public ArchiveTreeStructureViewModel ArchiveStructure { get; set; }

        /// <summary>
        /// Reading returns an empty list until both ArchiveStructure and Tag exist. Writing hands
        /// the list to ArchiveStructure for the current Tag and is ignored when Tag is null.
        /// </summary>
        public List<mEntityArchiveStructure> EntityArchiveStructure
        {
            get
            {
                if (ArchiveStructure == null || Tag == null)
                {
                    return new List<mEntityArchiveStructure>();
                }
                return ArchiveStructure.GetArchiveStructure(Tag.Id);
            }

            set
            {
                if (Tag != null)
                {
                    ArchiveStructure.SetArchiveStructure(value, Tag.Id, false);
                    OnPropertyChanged(nameof(ArchiveStructure));
                }                
            }
        }

        /// <summary>
        /// Each read builds a new command object, unlike the commands that RegisterCommands creates
        /// once.
        /// </summary>
        public RelayCommand Execute_HandleAvatarUpload => new RelayCommand(HandleAvatarUpload);
        public RelayCommand Execute_DeleteAvatar => new RelayCommand(DeleteAvatar);

        public OrganizationViewModel(mOrganization d, OrganizationService OrganizationService, Action<mOrganization> saveCallback, Action<mOrganization> deleteCallback) 
            : base(d, saveCallback, null, deleteCallback)
        {
            _OrganizationService = OrganizationService;
            Contacts = new ObservableCollection<ContactViewModel>();
            // ArchiveStructure must exist before the next line, because the EntityArchiveStructure
            // setter forwards the model's structure to it; ReloadArchiveStructure is passed in as
            // its callback.
            ArchiveStructure = new ArchiveTreeStructureViewModel(Id, ReloadArchiveStructure);
            EntityArchiveStructure = d.EntityArchiveStructure;
            RegisterCommands();
            HandleAvatarLoad();
        }
        /// <summary>
        /// Fetches the organization again by Id and pushes its archive structure through the
        /// setter, so the tree shows what the service returns.
        /// </summary>
        private void ReloadArchiveStructure()
        {
            var organization = _OrganizationService.GetOneById(Id, true);
            EntityArchiveStructure = organization.EntityArchiveStructure;
            OnPropertyChanged(nameof(EntityArchiveStructure));
        }
        private void RegisterCommands()
        {
            // Adding a contact is enabled only once the organization has a non-empty Id; the
            // delete command is always enabled.
            Command_SaveContact = new RelayCommand(SaveContact, () => { return Id != Guid.Empty; });
            Command_DeleteOrganization = new RelayCommand(ExecuteDelete, () => { return true; });
        }
        /// <summary>
        /// Wraps one contact with EditContact and DeleteContact as its callbacks and appends it to
        /// both lists. A failure is shown to the user instead of thrown.
        /// </summary>
        private void AddContactToCollection(mContact contact)
        {
            try
            {
                var contactViewModel = new ContactViewModel(contact, EditContact, null, DeleteContact);
                Contacts.Add(contactViewModel);
                // A contact added after the load joins the search snapshot too.
                ContactsToSearch.Add(contactViewModel);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }
        public void LoadContactsFromOrganization()
        {
            try
            {
                // Only Contacts is cleared here; ContactsToSearch is replaced as a whole inside
                // the callback.
                Contacts.Clear();
                _OrganizationService.GetContactsByOrganization(Id, delegate (List<mContact> data)
                {
                    data.ForEach(contact =>
                    {
                        AddContactToCollection(contact);
                    });
                    // Replacing the list after the loop drops the entries AddContactToCollection
                    // appended to the old list, so the search list ends up as an exact copy of the
                    // contacts just loaded.
                    ContactsToSearch = new List<ContactViewModel>(Contacts);

                }, ShowMessages);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        private void SaveContact()
        {
            try
            {
                // Opens a dialog on a new contact built from the organization model. On confirm,
                // the contact is sent to AddContact, and the contact that comes back is added to
                // both lists.
                new ContactDialog(new ContactViewModel(new mContact(BaseEntity), delegate (mContact Contact)
                {
                    _OrganizationService.AddContact(Contact, delegate (mContact u)
                    {
                        AddContactToCollection(u);

                    }, ShowMessages);

                }, null, null)).ShowDialog();
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }
        private void EditContact(mContact DialogContact)
        {
            try
            {
                var contactService = ServiceProvider.GetService<ContactService>();

                // Only a contact already present in the shown list is saved; an Id not found in
                // Contacts makes the call do nothing.
                var contact = Contacts.FirstOrDefault(cnt => cnt.Id == DialogContact.Id);

                if (contact != null)
                {
                    contactService.Save(DialogContact,
                    delegate (mContact u)
                    {
                        // After a save, the whole list is reloaded from the service rather than
                        // patched, and the reload runs through ForceMainThreadAction because it
                        // changes collections bound to the view.
                        ForceMainThreadAction(() => LoadContactsFromOrganization());

                    }, ShowMessages);
                }
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }
        private void DeleteContact(mContact DialogContact)
        {
            try
            {
                // Asks for confirmation, naming the contact in brackets; the deletion runs only
                // from the dialog's yes callback.
                new YesNoDialog(Resources.lbl_Contact, Resources.msg_ContactEliminationConfirmation + " [ " + DialogContact.Designation + " ]?", delegate
                {
                    var contactService = ServiceProvider.GetService<ContactService>();

                    var contactvm = Contacts.FirstOrDefault(cnt => cnt.Id == DialogContact.Id);

                    if (contactvm != null)
                    {
                        contactService.Delete(contactvm.ToBaseEntity(),
                            delegate (bool u)
                            {
                                // The same view model object is removed from both lists, so the
                                // next ContactSearch cannot bring it back.
                                Contacts.Remove(contactvm);
                                ContactsToSearch.Remove(contactvm);

                            }, ShowMessages);
                    }

                }, null).ShowDialog();
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        /// <summary>
        /// Serves as the success callback of GetAvatar and as the fallback on error. A null stream
        /// shows the default icon from the Assets folder under the application's startup path.
        /// </summary>
        public void PrintAvatar(Stream avatar)
        {
            if (avatar == null)
            {
                Avatar = new BitmapImage(new Uri(System.Windows.Forms.Application.StartupPath + "/Assets/DefaultIcon.png"));
                return;
            }

            //Convert the Stream(Bytes) into an Bitmap obj that we will use to display it w/WPF
            BitmapImage bitmap = new BitmapImage();
            // BeginInit and EndInit bracket the StreamSource assignment, which is how a
            // BitmapImage takes its source after construction.
            bitmap.BeginInit();
            bitmap.StreamSource = avatar;
            bitmap.EndInit();
            Avatar = bitmap;

        }

        public void HandleAvatarLoad()
        {
            try
            {
                var CreatorService = ServiceProvider.GetService<AvatarService>();
                // Loads the image stored for this organization's Id; if the call throws, the
                // default icon is shown before the error.
                CreatorService.GetAvatar(Id, PrintAvatar, ShowMessages);
            }
            catch (Exception ex)
            {
                PrintAvatar(null);
                ShowException(ex);
            }
        }
        public void HandleAvatarUpload()
        {
            try
            {
                System.Drawing.Imaging.ImageCodecInfo[] codecInfo = ImageCodecInfo.GetImageEncoders();
                // The filter lists every installed encoder's extensions after one label. For
                // example, encoders reporting "*.BMP;*.DIB" and "*.PNG" give "Image
                // Files|*.BMP;*.DIB;*.PNG;".
                string sFilter = "Image Files|";

                foreach (ImageCodecInfo icol in codecInfo)
                {
                    sFilter += icol.FilenameExtension + ";";
                }

                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog() { Filter = sFilter };

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var stream = new MemoryStream();

                    using Bitmap image = new Bitmap(dlg.FileName);

                    // The chosen image is resized to 200 by 200 and saved in the source file's own
                    // format before it is sent.
                    using var resizedImage = ImageHelper.ResizeImage(image, new Size(200, 200), true);

                    //Save output
                    resizedImage.Save(stream, image.RawFormat);

                    var CreatorService = ServiceProvider.GetService<AvatarService>();
                    // After a successful upload, HandleAvatarLoad fetches the stored avatar again
                    // rather than showing the local copy.
                    CreatorService.PostAvatar(Id, stream, HandleAvatarLoad, ShowMessages);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        public void DeleteAvatar()
        {
            try
            {
                var CreatorService = ServiceProvider.GetService<AvatarService>();
                // On success the avatar is reloaded, so the view shows whatever the service
                // returns after the deletion.
                CreatorService.DeleteAvatar(Id, HandleAvatarLoad, ShowMessages);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
    }
}
