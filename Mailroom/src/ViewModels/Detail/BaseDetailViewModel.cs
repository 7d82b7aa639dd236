/*
 * Generic detail view model for one entity type T, copying values between the entity and its own
 * properties with the shared mapper. The source entity is mapped onto the view model when it is
 * constructed, and ToBaseEntity maps the view model back onto a new T. The save, edit and delete
 * commands each build that fresh entity and pass it to a callback supplied by the owner. The
 * dialog commands do the same and then close the attached Window with a dialog result. Validation
 * reflects over the runtime type's public properties and gathers every empty required value into
 * one exception, which each command handler catches and shows.
 */
using AutoMapper;
using Mailroom.Core.Models.Data.Interfaces;
using Mailroom.Core.Models.System;
using Mailroom.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Mailroom.ViewModels.Detail
{
    public class BaseDetailViewModel<T> : BaseViewModel where T : IBaseEntity, new()
    {
        private bool?
            _dialogResult;

        public Guid Id { get; set; }

        /// <summary>
        /// Must be set before the dialog save or cancel commands run; otherwise Close is called on
        /// null and the resulting exception is shown.
        /// </summary>
        public Window Dialog { get; set; }


        /// <summary>
        /// Save and edit validate only when this is true; this class only clears it, and subclass
        /// setters are what raise it.
        /// </summary>
        public bool IsDirty { get; set; }

        public bool? DialogResult
        {
            get
            {
                return _dialogResult;
            }
            set
            {
                // Only stored when it differs; no change notification is raised.
                if (_dialogResult != value) _dialogResult = value;
            }
        }

        /// <summary>
        /// The entity the view model was mapped from; RevertData maps it back to undo edits.
        /// </summary>
        public T BaseEntity;
        /// <summary>
        /// When true, ExecuteSaveDialog saves and closes only while SelectedTabIndex is 0.
        /// </summary>
        public bool HasSelectedTabIndex = false;

        public Action<T> SaveCallbackWithEntity { get; set; }
        public Action<T> EditCallbackWithEntity { get; set; }
        public Action<T> DeleteCallbackWithEntity { get; set; }


        public RelayCommand Command_ExecuteSave { get; private set; }
        public RelayCommand Command_ExecuteEdit { get; private set; }

        public RelayCommand Command_ExecuteDelete { get; private set; }
        public RelayCommand Command_ExecuteSaveDialog { get; private set; }
        public RelayCommand Command_ExecuteCancelDialog { get; private set; }


        public int SelectedTabIndex { get; set; }

        public T ToBaseEntity()
        {
            // The new() constraint allows a blank T; the mapper fills it from this view model, and
            // BaseEntity itself is left untouched.
            var u = new T();
            NMapperConfig.Mapper.Map(this, u);
            return u;
        }


        public BaseDetailViewModel()
        {
            Command_ExecuteSaveDialog = new RelayCommand(ExecuteSaveDialog, () => { return true; });
            Command_ExecuteCancelDialog = new RelayCommand(ExecuteCancelDialog, () => { return true; });

            Command_ExecuteSave = new RelayCommand(ExecuteSave, () => { return true; });
            Command_ExecuteEdit = new RelayCommand(ExecuteEdit, () => { return true; });
            Command_ExecuteDelete = new RelayCommand(ExecuteDelete, () => { return true; });

        }

        public BaseDetailViewModel(T source, Action<T> saveCallback, Action<T> editCallback, Action<T> deleteCallback)
            : this()
        {
            // Set initial base entity
            BaseEntity = source;

            // Cleared before mapping, so any property setter that marks the model dirty during the
            // mapping leaves it true.
            IsDirty = false;

            NMapperConfig.Mapper.Map(source, this);

            RegisterCommands(saveCallback, editCallback, deleteCallback);

        }

        public void RegisterCommands(Action<T> saveCallback, Action<T> editCallback, Action<T> deleteCallback)
        {
            // Null arguments are skipped, so an earlier callback is kept; a command whose callback
            // was never set fails with a null reference, which its catch shows.
            if (saveCallback != null)
            {
                SaveCallbackWithEntity = saveCallback;
            }

            if (editCallback != null)
            {
                EditCallbackWithEntity = editCallback;
            }

            if (deleteCallback != null)
            {
                DeleteCallbackWithEntity = deleteCallback;
            }
        }

        public virtual void Validate()
        {
            // Reflect all fields
            var listMessages = new List<String>();
            // GetType returns the runtime type, so properties declared by subclasses are checked
            // too; for example, an empty Designation adds the fill-field text followed by " [
            // Designation ]".
            foreach (var property in this.GetType().GetProperties())
            {
                foreach (var atr in Attribute.GetCustomAttributes(property))
                {
                    if (atr is Attributes.stringRequiredAttribute)
                    {
                        // Values are tested through ToString, so a null property counts as missing
                        // for any type.
                        if (string.IsNullOrEmpty(property.GetValue(this)?.ToString()))
                        {
                            listMessages.Add(Language.Resources.msg_FillField + $" [ { property.Name } ]");
                        }
                    }
                }
            }
            if (listMessages.Count() > 0)
            {
                String errormessage = "";
                // Each message is followed by a space and a newline before the exception is
                // thrown.
                listMessages.ForEach(msg => { errormessage = errormessage + msg + " " + Environment.NewLine; });
                throw new Exception(errormessage);
            }
        }

        public void ExecuteSave()
        {
            try
            {
                if (IsDirty)
                {
                    Validate();
                }

                // When nothing is dirty, validation is skipped and the entity is still built and
                // passed on.
                SaveCallbackWithEntity(ToBaseEntity());
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        public void ExecuteEdit()
        {
            try
            {
                if (IsDirty)
                {
                    Validate();
                }

                EditCallbackWithEntity(ToBaseEntity());
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        public void ExecuteDelete()
        {
            try
            {
                // Delete never validates; the current values are mapped and passed as they are.
                DeleteCallbackWithEntity(ToBaseEntity());
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Always validates, even when nothing changed. With tab tracking on, it saves and closes
        /// only from the first tab; on other tabs it does nothing. A save callback that throws
        /// leaves the dialog open.
        /// </summary>
        public void ExecuteSaveDialog()
        {
            try
            {
                Validate();
                if (!HasSelectedTabIndex || SelectedTabIndex == 0)
                {
                    SaveCallbackWithEntity(ToBaseEntity());
                    DialogResult = true;
                    Dialog.Close();
                }
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        public void ExecuteCancelDialog()
        {
            try
            {
                // The result is set before closing; any exception from Close is caught and shown.
                DialogResult = false;
                Dialog.Close();
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }


        public void RevertData()
        {
            // Restores every mapped property from the stored entity; IsDirty is not reset here.
            NMapperConfig.Mapper.Map(BaseEntity, this);
        }
    }
}
