/*
 * Holds one tag for binding. Name and the type code raise change notifications, and the raw short
 * State is also exposed as the boolean IsSelected.
 */
using Mailroom.Attributes;
using Mailroom.Core.Models.Data.Organization;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Helpers;
using System;

namespace Mailroom.ViewModels.Detail
{
    public class TagViewModel : BaseDetailViewModel<mTag>
    {
        public Guid Id { get; set; }

        public string _name;
        public short _tagTypeCode { get; set; }

        public string Action { get; set; }
        public Guid syncId { get; set; }

        private short state;

        /// <summary>
        /// Setting State raises the notification for IsSelected, not for State, so bindings on
        /// IsSelected refresh whenever the raw state changes.
        /// </summary>
        public short State
        {
            get { return this.state; }
            set
            {
                this.state = value;
                OnPropertyChanged("IsSelected");
            }
        }
        /// <summary>
        /// True only when State equals RuleMailActive. Writing true stores RuleMailActive and
        /// writing false stores RuleMailInactive, each converted to short.
        /// </summary>
        public bool IsSelected
        {
            get
            {

                return this.State == (int)RuleMailStates.RuleMailActive;
            }
            set
            {
                if (value)
                {
                    this.State = Convert.ToInt16((int)RuleMailStates.RuleMailActive);
                }
                else
                {
                    this.State = Convert.ToInt16((int)RuleMailStates.RuleMailInactive);
                }
            }
        }
        /// <summary>
        /// Only this constructor sets Name, to an empty string; the two constructors below ignore
        /// their arguments.
        /// </summary>
        public TagViewModel()
        {
            Name = string.Empty;
        }
        public TagViewModel(System.Action saveCallback)
        {
        }
        public TagViewModel(mOrganization o, System.Action saveCallback)
        {
        }        

        [stringRequired]
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public short TagTypeCode
        {
            get
            {
                return _tagTypeCode;
            }
            set
            {
                _tagTypeCode = value;
                OnPropertyChanged(nameof(TagTypeCode));
            }
        }
    }
}
