/*
 * Defines the shared data model: entity and item kinds, access rights, the identity type
 * EntityBase with its subclasses, and tasks with their properties. Identity is by kind and id
 * only. Two values with equal EntityType and Id are equal whatever their subclass or name, and the
 * hash combines the same two fields. That lets them serve as dictionary keys and in the navigation
 * tree's relation lookups.
 */
using System;
using System.Collections.Generic;

namespace PELDEBEX.ServerCluster.Common
{
    public static class Constants
    {
        /// <summary>
        /// The earliest date that SQL Server's datetime type stores.
        /// </summary>
        public static readonly DateTime SqlMinimumDateTime = new DateTime(1753, 1, 1);
    }

    /// <summary>
    /// Root stands for the level above all entities; MultiEntityArgs.Type and the main window's
    /// top-level selections use it.
    /// </summary>
    public enum EntityType { Root, User, Company, Contact, Project, Task }

    public enum EntityRelationType { None, BelongsTo, Requestor, LinkedTo }

    public enum ItemType { Task }

    public enum ItemDirection { Outbox, Inbox }

    public enum AccessRight { Read, Edit, RemoveItem }

    [Serializable]
    public class EntityBase
    {
        public EntityBase(EntityType entityType, Guid id)
        {
            EntityType = entityType;
            Id = id;
        }

        public EntityType EntityType { get; private set; }
        public Guid Id { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as EntityBase;
            // Uses as, so any subclass compares equal to a base instance with the same type and
            // id. An EntityItem named "A" equals new EntityBase(its type, its id).
            return other != null && other.EntityType == EntityType && other.Id == Id;
        }

        public override int GetHashCode()
        {
            // Built from the same fields as Equals, so equal values hash alike.
            return Id.GetHashCode() ^ (int)EntityType;
        }
    }

    public interface IEntityItem
    {
        string Name { get; }
    }

    // A named entity: a user, company, contact or project. A system entity keeps its items under SystemId.
    public class EntityItem : EntityBase, IEntityItem
    {
        public EntityItem(EntityType entityType, Guid id, string name) : base(entityType, id)
        {
            Name = name;
        }

        public string Name { get; private set; }
        /// <summary>
        /// Guid.Empty marks an entity that is not a system entity; EntityArgs.IfSystem tests this.
        /// </summary>
        public Guid SystemId { get; set; }
    }

    public class ProjectItem : EntityItem
    {
        public ProjectItem(Guid id, string name, bool shareItems) : base(EntityType.Project, id, name)
        {
            ShareItems = shareItems;
        }

        public bool ShareItems { get; private set; }
    }

    // Links an item (on the right) to an entity (on the left).
    public class ItemRelation
    {
        public EntityType LeftType { get; set; }
        public Guid LeftId { get; set; }
        public ItemType ItemType { get; set; }
        public Guid ItemId { get; set; }
    }
}

namespace PELDEBEX.ServerCluster.Task
{
    using PELDEBEX.ServerCluster.Common;

    public enum TaskPropertyType { Status, ProgressUnit, Priority, Type }

    public enum TaskMessageType { TaskChanged }

    [Serializable]
    public class TaskProperty
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int IconIndex { get; set; }
        public TaskPropertyType PropertyType { get; set; }
        public bool IsCompleted { get; set; }
    }

    [Serializable]
    public class Task : EntityBase
    {
        public Task(Guid id) : base(EntityType.Task, id)
        {
            // Both lists start empty, so a new task begins with no assignees and no links.
            AssignedTo = new List<Guid>();
            LinkedTo = new List<EntityBase>();
        }

        public string Subject { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public float PercentComplete { get; set; }
        public bool DidPercentCompleteChange { get; set; }
        public TaskProperty Status { get; set; }
        public TaskProperty Priority { get; set; }
        public TaskProperty Type { get; set; }
        public Guid OwnerId { get; set; }
        public bool IsRemoved { get; set; }
        public List<Guid> AssignedTo { get; set; }
        public List<EntityBase> LinkedTo { get; set; }

        public Guid StatusId
        {
            // Gives Guid.Empty when the task has no status, the same value an unset TaskFilter
            // status holds.
            get { return Status == null ? Guid.Empty : Status.Id; }
        }
    }
}
