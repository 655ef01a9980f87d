/*
 * Declares what a client view offers for loading, saving, editing and tracking unsaved changes.
 */
using System;

namespace Velrero.Client.Views
{
    public interface IView
    {
        event EventHandler StateChanged;

        bool HasChanges { get; }
        bool CanSave { get; }
        bool CanEdit { get; }

        void Clear();
        void Reload();
        void Load(string key);
        void Save();
        void MarkChanged();
        void MarkSaved();

        /// <summary>
        /// These defaults report add and delete as unavailable, and Add and Delete do nothing
        /// unless an implementer overrides them.
        /// </summary>
        bool CanAdd => false;
        bool CanDelete => false;

        void Add() { }
        void Delete() { }
    }
}
