using Mailroom.Core.Helpers;
using Mailroom.Core.Models.Data.Mail;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.Data.User;
using Mailroom.Core.Models.Runtime;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mailroom.ViewModels.Controls
{
    /// <summary>
    /// The tag picker of one of a mail's lists (From, To or Tags): the chosen tags, and the
    /// existing tags like the typed text as suggestions. Bound to a saved entity, it sends each
    /// added or removed tag to the server at once.
    /// </summary>
    public class MultipleTag2ViewModel : BaseViewModel
    {
        private readonly mMailTagCollectionType _type;
        private readonly Guid _entityId;
        private readonly Action _changed;
        private readonly IWebClient _webClient;
        private string _searchText;

        public ObservableCollection<mTag> Tags { get; }
        public ObservableCollection<mTag> Suggestions { get; } = new ObservableCollection<mTag>();

        /// <summary>
        /// Lets the user add any tag; otherwise new tags need an administrator or mail handler
        /// role once the roles are known.
        /// </summary>
        public bool OverrideUserRoles { get; set; }

        public RelayCommand Command_AddTag { get; }
        public RelayCommand<mTag> Command_RemoveTag { get; }
        public RelayCommand<mTag> Command_PickSuggestion { get; }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                Set(ref _searchText, value);
                LoadSuggestions();
            }
        }

        public MultipleTag2ViewModel(List<mTag> tags, mMailTagCollectionType type)
        {
            _type = type;
            Tags = new ObservableCollection<mTag>(tags ?? new List<mTag>());
            // The typed text is trimmed before it is added. Without the roles in CanCreateTags the
            // command is disabled, but suggestions can still be picked.
            Command_AddTag = new RelayCommand(() => AddTag(new mTag { Name = SearchText?.Trim() }), () => CanCreateTags);
            Command_RemoveTag = new RelayCommand<mTag>(RemoveTag);
            Command_PickSuggestion = new RelayCommand<mTag>(AddTag);
        }

        public MultipleTag2ViewModel(List<mTag> tags, Guid entityId, mMailTagCollectionType type) : this(tags, type)
        {
            _entityId = entityId;
            // Only this constructor sets a web client, so only a picker bound to an entity id
            // sends tags to the server.
            _webClient = ServiceProvider.GetService<MailService>();
        }

        public MultipleTag2ViewModel(List<mTag> tags, mMailTagCollectionType type, Action changed) : this(tags, type)
        {
            _changed = changed;
        }

        private bool CanCreateTags => OverrideUserRoles || RuntimePreferences.Roles == null
            || RuntimePreferences.Roles.Contains(mUserRoles.Administrator) || RuntimePreferences.Roles.Contains(mUserRoles.MailHandler);

        public List<mTag> GetTags() => Tags.ToList();

        public List<string> GetTagNames() => Tags.Select(t => t.Name).ToList();

        public void Reset()
        {
            Tags.Clear();
            SearchText = null;
        }

        public void AddTag(mTag tag)
        {
            // Names match ignoring case, so "Invoice" and "invoice" count as one tag. A null tag
            // or a blank name is ignored.
            if (string.IsNullOrWhiteSpace(tag?.Name) || Tags.Any(t => string.Equals(t.Name, tag.Name, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            Tags.Add(tag);
            // Clearing the text also clears the suggestions through the SearchText setter.
            SearchText = null;
            Send(tag, TagAction.Ins);
        }

        private void RemoveTag(mTag tag)
        {
            // Send runs only when the tag was actually in the list, so removing an absent tag
            // sends nothing.
            if (tag != null && Tags.Remove(tag))
            {
                Send(tag, TagAction.Del);
            }
        }

        /// <summary>
        /// Tells the owner, or, for a saved entity, the server; the server's tags then replace
        /// the picker's own.
        /// </summary>
        private void Send(mTag tag, TagAction action)
        {
            // The owner callback runs before the server check, so local and bound pickers both
            // invoke it.
            _changed?.Invoke();
            if (_webClient == null || _entityId == Guid.Empty)
            {
                return;
            }

            var tagAction = new mTagsActions { tagid = tag.Id, tagname = tag.Name, action = action, mailtagcollectiontype = _type };
            _webClient.SetTags(_entityId, new List<mTagsActions>() { tagAction }, results =>
            {
                _webClient.GetEntityTags(_entityId, entityTags => ForceMainThreadAction(() =>
                {
                    // A locally added tag may not have the server id yet. It takes the id of its
                    // insert result, matched by name, before the stale pass below compares ids.
                    // Without this step it could match no entity tag and be removed.
                    foreach (var result in results.Where(r => r.action == TagAction.Ins))
                    {
                        var added = Tags.FirstOrDefault(t => string.Equals(t.Name, result.tagname, StringComparison.OrdinalIgnoreCase));
                        if (added != null) added.Id = result.tagid;
                    }
                    // The stale tags are copied with ToList first, because removing from Tags
                    // while enumerating it would throw.
                    foreach (var stale in Tags.Where(t => !entityTags.Any(e => e.Id == t.Id)).ToList())
                    {
                        Tags.Remove(stale);
                    }
                }), ShowMessages);
            }, ShowMessages);
        }

        private async void LoadSuggestions()
        {
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                Suggestions.Clear();
                return;
            }

            // The text is captured so a reply that belongs to an older query, arriving after the
            // user typed more, is dropped.
            var target = SearchText;
            await ServiceProvider.GetService<TagService>().GetTagsAlikeAsync(target, _type, tags => ForceMainThreadAction(() =>
            {
                if (target != SearchText) return;
                Suggestions.Clear();
                // Tags already chosen are left out of the suggestions, compared by id.
                foreach (var tag in tags.Where(t => !Tags.Any(c => c.Id == t.Id)))
                {
                    Suggestions.Add(tag);
                }
            }), ShowMessages);
        }
    }
}
