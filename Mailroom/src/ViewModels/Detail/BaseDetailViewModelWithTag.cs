/*
 * Extends the detail base with a tag, a required designation and a view or edit mode. Setting the
 * designation marks the model dirty and, unless the tag name is protected, derives the tag name
 * from it. ModelState decides whether the detail panel or the edit panel is visible, and two
 * commands switch between view and edit. Validation adds a check that a tag-required value is not
 * already used by another tag, asking the tag service and waiting for its answer.
 */
using AutoMapper;
using Mailroom.Attributes;
using Mailroom.Core.Models.Data.Interfaces;
using Mailroom.Core.Models.System;
using Mailroom.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mailroom.Core.Services.Data;
using System.Windows;
using Mailroom.Services;

namespace Mailroom.ViewModels.Detail
{
    /* 
     * Base details with tag support
     * Use for complex pages with Tag and modes. Otherwise use BaseDetailsViewModel
     * 
     */


    public class BaseDetailViewModelWithTag<T> : BaseDetailViewModel<T> where T : IBaseEntityWithTag, new()
    {
        private Visibility _isDetailVisibility;
        private Visibility _isEditVisibility;
        private string _designation;
        /// <summary>
        /// When true, the Designation setter leaves Tag.Name untouched.
        /// </summary>
        private bool _isTagNameProtected;

        /// <summary>
        /// Assigning this directly does not update the panels; use SetStateTo, which also calls
        /// SetVisibility.
        /// </summary>
        public short ModelState { get; set; } // 0 = adding; 1 = viewing; 2 = editing




        /// <summary>
        /// This setter raises no notification; SetVisibility writes the backing fields and raises
        /// both panel notifications itself.
        /// </summary>
        public Visibility IsDetailVisibility { get => _isDetailVisibility; set { _isDetailVisibility = value; } }
        public Visibility IsEditVisibility { get => _isEditVisibility; set { _isEditVisibility = value; OnPropertyChanged("IsEditVisibility"); } }
        public bool IsReadOnly { get => false; }
        public bool IsEnabled { get => true; }

        [stringRequired] public virtual String Designation
        {
            get => _designation;
            set
            {
                _designation = value;
                OnPropertyChanged("Designation");
                // Nothing in this class clears the flag again except the constructor after its
                // mapping.
                if (!IsDirty)
                {
                    IsDirty = true;
                }
                if (Tag != null && !_isTagNameProtected)
                {
                    // Example: "Main Office, North" becomes "main-office--north", since the space
                    // before "North" and the comma each turn into a dash; a null designation gives
                    // a null tag name.
                    Tag.Name = Designation?.ToLower().Replace(' ', '-').Replace(',', '-');
                    OnPropertyChanged("TagName");
                }
            }
        }

        public TagViewModel Tag { get; set; }

        public RelayCommand Command_SetPageToEdit { get; private set; }
        public RelayCommand Command_SetPageToDetails { get; private set; }

        public BaseDetailViewModelWithTag() : base()
        {
            Tag = new TagViewModel();
        }

        /// <summary>
        /// This constructor implicitly calls the parameterless base constructor, so the mapping is
        /// done here rather than in the base.
        /// </summary>
        public BaseDetailViewModelWithTag(T source, Action<T> saveCallback, Action<T> editCallback, Action<T> deleteCallback)
        {
            // Set initial base entity
            BaseEntity = source;
            NMapperConfig.Mapper.Map(source, this);
            // Only when the source has no tag is an empty one created; otherwise Tag is whatever
            // the mapping set.
            if (source.Tag == null)
            {
                Tag = new TagViewModel();
            }

            // Reset after mapping because the Designation setter marks the model dirty while the
            // mapper assigns it.
            IsDirty = false;
            // Register custom commands to worker
            RegisterCommands(saveCallback, editCallback, deleteCallback);
            // Every instance built from a source starts in View mode.
            InitializeVisibilities();
        }

        public virtual void InitializeVisibilities()
        {
            // Initialize visibilities
            ModelState = Core.Helpers.ModelState.View;
            Command_SetPageToEdit = new RelayCommand(() => { SetStateTo(Core.Helpers.ModelState.Edit); }, () => { return true; });
            Command_SetPageToDetails = new RelayCommand(() => { SetStateTo(Core.Helpers.ModelState.View); }, () => { return true; });
            SetVisibility();
        }



        public virtual void SetStateTo(short newState)
        {
            this.ModelState = newState;
            SetVisibility();
        }

        public virtual void SetVisibility()
        {
            // Both panels are collapsed first, so a state outside the three cases shows neither.
            _isDetailVisibility = Visibility.Collapsed;
            _isEditVisibility = Visibility.Collapsed;

            // set Visibilities
            switch (ModelState)
            {
                // New and Edit both show the edit panel; only View shows the detail panel.
                case Core.Helpers.ModelState.New:
                    _isEditVisibility = Visibility.Visible;
                    break;
                case Core.Helpers.ModelState.View:
                    _isDetailVisibility = Visibility.Visible;
                    break;
                case Core.Helpers.ModelState.Edit:
                    _isEditVisibility = Visibility.Visible;
                    break;
            }

            OnPropertyChanged("IsEditVisibility");
            OnPropertyChanged("IsDetailVisibility");
            // IsReadOnly and IsEnabled return constants; these notifications only make bindings
            // re-read them.
            OnPropertyChanged("IsReadOnly");
            OnPropertyChanged("IsEnabled");
        }

        /// <summary>
        /// Unlike the base version, each message ends with ";" and the messages are joined with no
        /// separator.
        /// </summary>
        public override void Validate()
        {
            // Reflect all fields
            var retval = new List<String>();

            foreach (var property in this.GetType().GetProperties())
            {
                // Get Attributes
                foreach (var atr in Attribute.GetCustomAttributes(property))
                {
                    if (atr is stringRequiredAttribute)
                    {
                        if (string.IsNullOrEmpty(property.GetValue(this)?.ToString()))
                        {
                            retval.Add(Language.Resources.msg_FillField + $" [ { property.Name } ];");
                        }
                    }

                    if (atr is TagRequiredAttribute)
                    {
                        // An empty tag-required value gets the same fill-field message as a
                        // required string and skips the in-use check.
                        if (string.IsNullOrEmpty(property.GetValue(this)?.ToString()))
                        {
                            retval.Add(Language.Resources.msg_FillField + $" [ { property.Name } ];");
                        }
                        else
                        {
                            var tagname = property.GetValue(this).ToString();
                            // The tag-in-use answer is waited for off the UI thread, so it is in
                            // the list before the check below.
                            Task.Run(() => new TagService().IsTagInUse(tagname, (bool result) =>
                            {
                                // Only a true reply adds a message; a false reply leaves the value
                                // accepted.
                                if (result == true)
                                {
                                    retval.Add($"Tag [ { tagname } ] { Language.Resources.msg_XAlreadyInUse };");
                                }
                            })).Wait();
                        }
                    }
                }
            }

            if (retval.Count() > 0)
            {
                String errormessage = "";
                retval.ForEach(msg => { errormessage += msg; });
                // For example, two missing fields give "...[ A ];...[ B ];" in one message; the
                // calling command's catch shows it.
                throw new Exception(errormessage);
            }
        }
    }
}
