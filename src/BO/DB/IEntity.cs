/*
 * Contract for persisted entities: a Guid identity, save and lifecycle hooks, and a soft-delete
 * flag with its timestamp.
 */
using System;

namespace Brarovo.Card.Domain.BO.DB
{
    public interface IEntity
    {
        Guid Id { get; }
        void GenerateIdIfEmpty();
        void SaveOrUpdate();
        void OnLoad();
        void OnSave();
        void OnCreate();
	    bool IsSaved();

	    bool IsDeleted { get; }
	    DateTime? WhenDeleted { get; }
		void MarkDeleted(bool delete);
    }
}
