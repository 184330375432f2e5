// Stand-in for the PELDEBEX server that the client talks to: an in-memory store filled from a small XML data file
// (see sample-data.xml beside this file). It does the real reads and updates and raises TaskChanged when a task
// changes. Keys in the file are plain words; each becomes a Guid made from the word.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Task;

namespace PELDEBEX.ServerCluster.Client
{
    using Task = PELDEBEX.ServerCluster.Task.Task;

    public class PELDEBEXServer
    {
        internal readonly Dictionary<EntityBase, EntityItem> Entities = new Dictionary<EntityBase, EntityItem>();
        internal readonly List<EntityRelation> Relations = new List<EntityRelation>();
        internal readonly List<TaskProperty> Properties = new List<TaskProperty>();
        internal readonly Dictionary<Guid, Task> Tasks = new Dictionary<Guid, Task>();
        internal readonly Dictionary<Guid, List<Guid>> Assignees = new Dictionary<Guid, List<Guid>>();
        internal readonly List<ItemRelation> Links = new List<ItemRelation>();
        internal readonly HashSet<Guid> Attachments = new HashSet<Guid>();
        internal readonly List<Tuple<Guid, Guid, AccessRight>> Grants = new List<Tuple<Guid, Guid, AccessRight>>();
        internal readonly List<TaskHistory> History = new List<TaskHistory>();

        public PELDEBEXServer(string dataFile)
        {
            XElement data = XDocument.Load(dataFile).Root;
            foreach (XElement e in data.Elements().Where(e => Enum.IsDefined(typeof(EntityType), Capitalized(e.Name.LocalName))))
            {
                var type = (EntityType)Enum.Parse(typeof(EntityType), Capitalized(e.Name.LocalName));
                EntityItem item = type == EntityType.Project
                    ? new ProjectItem(Id(e, "id"), (string)e.Attribute("name"), (bool?)e.Attribute("shareItems") == true)
                    : new EntityItem(type, Id(e, "id"), (string)e.Attribute("name"));
                item.SystemId = Id(e, "system");
                Entities[item] = item;
            }
            foreach (XElement e in data.Elements("relation"))
                Relations.Add(new EntityRelation(Ref((string)e.Attribute("parent")), Ref((string)e.Attribute("child")), (EntityRelationType)Enum.Parse(typeof(EntityRelationType), (string)e.Attribute("type"))));
            foreach (XElement e in data.Elements("property"))
                Properties.Add(new TaskProperty
                {
                    Id = Id(e, "id"),
                    Name = (string)e.Attribute("name"),
                    IconIndex = (int)e.Attribute("icon"),
                    PropertyType = (TaskPropertyType)Enum.Parse(typeof(TaskPropertyType), (string)e.Attribute("type")),
                    IsCompleted = (bool?)e.Attribute("completed") == true
                });
            foreach (XElement e in data.Elements("task"))
            {
                var task = new Task(Id(e, "id"))
                {
                    Subject = (string)e.Attribute("subject"),
                    StartDate = Date(e, "start"),
                    EndDate = Date(e, "end"),
                    PercentComplete = (float?)e.Attribute("progress") ?? 0,
                    Status = Property(Id(e, "status")),
                    Priority = Property(Id(e, "priority")),
                    Type = Property(Id(e, "type")),
                    OwnerId = Id(e, "owner"),
                    IsRemoved = (bool?)e.Attribute("removed") == true
                };
                Tasks[task.Id] = task;
                Assignees[task.Id] = e.Elements("assignee").Select(a => Id(a, "user")).ToList();
                foreach (EntityBase entity in e.Elements("link").Select(l => Ref((string)l.Attribute("entity"))))
                    Links.Add(new ItemRelation { LeftType = entity.EntityType, LeftId = entity.Id, ItemType = ItemType.Task, ItemId = task.Id });
                if ((bool?)e.Attribute("attachment") == true)
                    Attachments.Add(task.Id);
            }
            foreach (XElement e in data.Elements("permission"))
                Grants.Add(Tuple.Create(Id(e, "user"), Id(e, "item"), (AccessRight)Enum.Parse(typeof(AccessRight), (string)e.Attribute("right"))));

            TaskDB = new TaskDB(this);
            TaskPropertyDB = new TaskPropertyDB(this);
            ItemRelationDB = new ItemRelationDB(this);
            EntityRelationDB = new EntityRelationDB(this);
            EntityDB = new EntityDB(this);
            PermissionDB = new PermissionDB(this);
        }

        public event Action<Task> TaskChanged;

        public TaskDB TaskDB { get; private set; }
        public TaskPropertyDB TaskPropertyDB { get; private set; }
        public ItemRelationDB ItemRelationDB { get; private set; }
        public EntityRelationDB EntityRelationDB { get; private set; }
        public EntityDB EntityDB { get; private set; }
        public PermissionDB PermissionDB { get; private set; }

        public static Guid ToId(string key)
        {
            using (MD5 md5 = MD5.Create())
                return key == null ? Guid.Empty : new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(key)));
        }

        internal void RaiseTaskChanged(Task task)
        {
            if (TaskChanged != null)
                TaskChanged(task);
        }

        internal TaskProperty Property(Guid id)
        {
            return Properties.FirstOrDefault(p => p.Id == id);
        }

        private static Guid Id(XElement e, string attribute)
        {
            return ToId((string)e.Attribute(attribute));
        }

        private static DateTime Date(XElement e, string attribute)
        {
            XAttribute a = e.Attribute(attribute);
            return a == null ? Constants.SqlMinimumDateTime : DateTime.Parse(a.Value, null, System.Globalization.DateTimeStyles.AdjustToUniversal);
        }

        private static EntityBase Ref(string typeAndKey)
        {
            string[] parts = typeAndKey.Split(':');
            return new EntityBase((EntityType)Enum.Parse(typeof(EntityType), parts[0]), ToId(parts[1]));
        }

        private static string Capitalized(string name)
        {
            return char.ToUpperInvariant(name[0]) + name.Substring(1);
        }
    }
}

namespace PELDEBEX.ServerCluster.Entity
{
    using PELDEBEX.ServerCluster.Client;
    using Task = PELDEBEX.ServerCluster.Task.Task;

    public class EntityRelation
    {
        public EntityRelation(EntityBase parent, EntityBase child, EntityRelationType relationType)
        {
            Parent = parent;
            Child = child;
            RelationType = relationType;
        }

        public EntityBase Parent { get; private set; }
        public EntityBase Child { get; private set; }
        public EntityRelationType RelationType { get; private set; }
    }

    public class TaskHistory
    {
        public Guid TaskId { get; set; }
        public DateTime Time { get; set; }
        public Guid UserId { get; set; }
        public float PercentComplete { get; set; }
        public string StatusName { get; set; }
    }

    public class TaskDB
    {
        private readonly PELDEBEXServer m_server;

        internal TaskDB(PELDEBEXServer server)
        {
            m_server = server;
        }

        // A copy of the stored task with its assignees and links filled; null when there is none.
        public Task Read(Guid id)
        {
            Task stored;
            if (!m_server.Tasks.TryGetValue(id, out stored))
                return null;
            Task task;
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, stored);
                stream.Position = 0;
                task = (Task)formatter.Deserialize(stream);
            }
            task.AssignedTo = GetTaskAssignees(id).ToList();
            task.LinkedTo = m_server.ItemRelationDB.ListAll(ItemType.Task, id).Select(r => new EntityBase(r.LeftType, r.LeftId)).ToList();
            return task;
        }

        public Task Update(Task task)
        {
            Task stored = m_server.Tasks[task.Id];
            stored.Subject = task.Subject;
            stored.StartDate = task.StartDate;
            stored.EndDate = task.EndDate;
            if (task.DidPercentCompleteChange)
                stored.PercentComplete = task.PercentComplete;
            stored.Status = task.Status;
            stored.Priority = task.Priority;
            stored.Type = task.Type;
            return Changed(task.Id);
        }

        public void Delete(Task task)
        {
            m_server.Tasks.Remove(task.Id);
            m_server.Assignees.Remove(task.Id);
            m_server.Links.RemoveAll(r => r.ItemId == task.Id);
            m_server.RaiseTaskChanged(task);
        }

        public void MarkAsRemoved(Guid id)
        {
            m_server.Tasks[id].IsRemoved = true;
            Changed(id);
        }

        public IList<Guid> GetTaskAssignees(Guid id)
        {
            List<Guid> ids;
            return m_server.Assignees.TryGetValue(id, out ids) ? ids.ToList() : new List<Guid>();
        }

        public void UpdateTaskAssigneees(Guid id, IList<Guid> userIds)
        {
            m_server.Assignees[id] = userIds.ToList();
            Changed(id);
        }

        public bool HasAttachments(Guid id)
        {
            return m_server.Attachments.Contains(id);
        }

        public void RecordTaskHistory(Task task, Guid userId)
        {
            Task stored = m_server.Tasks[task.Id];
            m_server.History.Add(new TaskHistory { TaskId = task.Id, Time = DateTime.UtcNow, UserId = userId, PercentComplete = stored.PercentComplete, StatusName = stored.Status == null ? null : stored.Status.Name });
        }

        public IList<TaskHistory> ReadHistory(Guid id)
        {
            return m_server.History.Where(h => h.TaskId == id).ToList();
        }

        private Task Changed(Guid id)
        {
            Task task = Read(id);
            m_server.RaiseTaskChanged(task);
            return task;
        }
    }

    public class TaskPropertyDB
    {
        private readonly PELDEBEXServer m_server;

        internal TaskPropertyDB(PELDEBEXServer server)
        {
            m_server = server;
        }

        public IList<TaskProperty> ReadAll()
        {
            return m_server.Properties.ToList();
        }
    }

    public class ItemRelationDB
    {
        private readonly PELDEBEXServer m_server;

        internal ItemRelationDB(PELDEBEXServer server)
        {
            m_server = server;
        }

        // The relations of one item, each naming the entity it is linked to on the left.
        public IList<ItemRelation> ListAll(ItemType itemType, Guid itemId)
        {
            return m_server.Links.Where(r => r.ItemType == itemType && r.ItemId == itemId).ToList();
        }

        public IList<Guid> ListItemIds(EntityType leftType, Guid leftId, ItemType itemType)
        {
            return m_server.Links.Where(r => r.LeftType == leftType && r.LeftId == leftId && r.ItemType == itemType).Select(r => r.ItemId).ToList();
        }

        public void Delete(EntityType leftType, Guid leftId, ItemType itemType, Guid itemId)
        {
            m_server.Links.RemoveAll(r => r.LeftType == leftType && r.LeftId == leftId && r.ItemType == itemType && r.ItemId == itemId);
        }
    }

    public class EntityRelationDB
    {
        private readonly PELDEBEXServer m_server;

        internal EntityRelationDB(PELDEBEXServer server)
        {
            m_server = server;
        }

        public IList<EntityRelation> ListAll()
        {
            return m_server.Relations.ToList();
        }

        // The ids of the entities of childType that stand in the relation under the given parent.
        public IList<Guid> ListAllIds(EntityType parentType, Guid parentId, EntityType childType, EntityRelationType relationType)
        {
            return m_server.Relations.Where(r => r.Parent.Equals(new EntityBase(parentType, parentId)) && r.Child.EntityType == childType && r.RelationType == relationType)
                .Select(r => r.Child.Id).ToList();
        }
    }

    public class EntityDB
    {
        private readonly PELDEBEXServer m_server;

        internal EntityDB(PELDEBEXServer server)
        {
            m_server = server;
        }

        public EntityItem Read(EntityBase entity)
        {
            EntityItem item;
            return m_server.Entities.TryGetValue(entity, out item) ? item : null;
        }

        public IList<EntityItem> ReadAll(EntityType entityType)
        {
            return m_server.Entities.Values.Where(e => e.EntityType == entityType).ToList();
        }
    }

    public class PermissionDB
    {
        private readonly PELDEBEXServer m_server;

        internal PermissionDB(PELDEBEXServer server)
        {
            m_server = server;
        }

        public bool IsGranted(Guid userId, Guid itemId, AccessRight right)
        {
            return m_server.Grants.Contains(Tuple.Create(userId, itemId, right));
        }
    }
}
