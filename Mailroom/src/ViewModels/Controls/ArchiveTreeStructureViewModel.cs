using Mailroom.Core.Models.Data.EntityArchiveStructure;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.System;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mailroom.ViewModels.Controls
{
    /// <summary>
    /// The archive-folder tree of a department or organization, and each of its folders: nodes
    /// are named by their tag and linked by ParentId; the top folders hang from the entity's tag.
    /// </summary>
    public class ArchiveTreeStructureViewModel : BaseViewModel
    {
        private readonly Guid _entityId;
        private readonly Action _reload;
        private Guid _rootTagId;
        private ArchiveTreeStructureViewModel _parent;
        private string _name;
        private string _newFolderName;
        private bool _isSelected;
        private bool _isExpanded;

        public Guid Id { get; set; }
        public Guid TagId { get; set; }
        public bool IsReadOnly { get; private set; }
        public ObservableCollection<ArchiveTreeStructureViewModel> Children { get; } = new ObservableCollection<ArchiveTreeStructureViewModel>();

        public string Name
        {
            get { return _name; }
            set { Set(ref _name, value); }
        }

        public string NewFolderName
        {
            get { return _newFolderName; }
            set { Set(ref _newFolderName, value); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(ref _isSelected, value); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { Set(ref _isExpanded, value); }
        }

        public RelayCommand Command_AddFolder { get; }
        public RelayCommand Command_RemoveFolder { get; }

        public ArchiveTreeStructureViewModel(Guid entityId, Action reload)
        {
            _entityId = entityId;
            _reload = reload;
            // A folder is saved at once, so it needs an entity that is stored already.
            Command_AddFolder = new RelayCommand(AddFolder, () => !IsReadOnly && _entityId != Guid.Empty);
            Command_RemoveFolder = new RelayCommand(RemoveFolder, () => !IsReadOnly);
        }

        private IEnumerable<ArchiveTreeStructureViewModel> Descendants => Children.SelectMany(c => new[] { c }.Concat(c.Descendants));

        /// <summary>
        /// Builds the tree from the rows; read-only trees only show the folders.
        /// </summary>
        public void SetArchiveStructure(List<mEntityArchiveStructure> rows, Guid rootTagId, bool readOnly)
        {
            IsReadOnly = readOnly;
            _rootTagId = rootTagId;
            Children.Clear();
            AddChildren(this, rows ?? new List<mEntityArchiveStructure>(), rootTagId);
        }

        private void AddChildren(ArchiveTreeStructureViewModel parent, List<mEntityArchiveStructure> rows, Guid parentId)
        {
            foreach (var row in rows.Where(r => r.ParentId == parentId))
            {
                var node = new ArchiveTreeStructureViewModel(_entityId, _reload) { Id = row.Id, TagId = row.TagId, Name = row.Tag?.Name, IsReadOnly = IsReadOnly, _parent = parent };
                parent.Children.Add(node);
                AddChildren(node, rows, row.Id);
            }
        }

        /// <summary>
        /// The tree as rows again, for the entity's save.
        /// </summary>
        public List<mEntityArchiveStructure> GetArchiveStructure(Guid rootTagId)
        {
            return Descendants.Select(n => new mEntityArchiveStructure
            {
                Id = n.Id,
                ParentId = n._parent == this ? rootTagId : n._parent.Id,
                EntityId = _entityId,
                TagId = n.TagId,
                Tag = new mTag { Id = n.TagId, Name = n.Name },
            }).ToList();
        }

        /// <summary>
        /// Saves a folder named NewFolderName on the server, under the selected folder or at the
        /// top (under the entity's tag), then reloads the tree.
        /// </summary>
        private void AddFolder()
        {
            if (string.IsNullOrWhiteSpace(NewFolderName)) return;
            var parent = Descendants.FirstOrDefault(n => n.IsSelected);
            var folder = new mEntityArchiveStructure { ParentId = parent?.Id ?? _rootTagId, EntityId = _entityId, Tag = new mTag { Name = NewFolderName.Trim() } };
            ServiceProvider.GetService<EntityArchiveStructureService>().Save(folder, saved => ForceMainThreadAction(() =>
            {
                NewFolderName = null;
                _reload?.Invoke();
            }), ShowMessages);
        }

        /// <summary>
        /// Deletes the selected folder on the server, then reloads the tree.
        /// </summary>
        private void RemoveFolder()
        {
            var node = Descendants.FirstOrDefault(n => n.IsSelected);
            if (node == null) return;
            ServiceProvider.GetService<EntityArchiveStructureService>().Delete(node.Id, deleted => ForceMainThreadAction(() =>
            {
                node._parent.Children.Remove(node);
                ShowMessage(new ApiErrorMessage { errorMessage = Language.Resources.msg_TreeNodeDeleted, errorSeverity = ApiResultErrorSeverity.Info });
                _reload?.Invoke();
            }), ShowMessages);
        }
    }
}
