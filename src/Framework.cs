/*
 * Routes commands and server messages to modules, and supplies the argument types and the worker
 * they use. An ActionTable maps string keys, usually an enum's name, to handlers and runs them in
 * registration order, either at once or posted. DefaultModule is an ActionTable that wraps each
 * server message in MessageReceivedArgs. ModuleInfoCollection maps a ModuleAttribute key to a
 * module type; ModuleInfo creates instances and remembers the primary one, to which
 * Actions.PerformAction sends keyed actions. AsyncWorker runs its work, catches any failure and
 * reports back on its owner control's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client.Framework.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public ModuleAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }
    }
}

namespace PELDEBEX.Client.Framework
{
    using PELDEBEX.Client.Framework.Attributes;
    using PELDEBEX.Client.Framework.Default.EventArgs;

    /// <summary>
    /// Returns a result that ActionTable.Perform may hand back to its caller, or null when there is
    /// none.
    /// </summary>
    public delegate System.EventArgs ActionHandler(string key, object sender, System.EventArgs args);

    public interface IModule
    {
        System.EventArgs PerformAction<T, TKey>(TKey key, object sender, System.EventArgs args);
    }

    // Handlers by key. An asynchronous handler is posted to the current synchronization context.
    public class ActionTable
    {
        /// <summary>
        /// Holds, for each key, the handlers in registration order, each with its async flag; a
        /// handler added twice runs twice.
        /// </summary>
        private readonly Dictionary<string, List<Tuple<ActionHandler, bool>>> m_handlers = new Dictionary<string, List<Tuple<ActionHandler, bool>>>();

        public void Add(string key, ActionHandler handler, bool ifAsync)
        {
            List<Tuple<ActionHandler, bool>> list;
            if (!m_handlers.TryGetValue(key, out list))
                m_handlers[key] = list = new List<Tuple<ActionHandler, bool>>();
            list.Add(Tuple.Create(handler, ifAsync));
        }

        public System.EventArgs Perform(string key, object sender, System.EventArgs args)
        {
            System.EventArgs ret = null;
            List<Tuple<ActionHandler, bool>> list;
            // An unknown key runs nothing and returns null.
            if (!m_handlers.TryGetValue(key, out list))
                return null;
            // Walks a copy, so a handler that registers more handlers while running does not
            // disturb the loop; the new handlers run from the next Perform.
            foreach (var handler in list.ToArray())
            {
                // Posted handlers run later, and their results are lost. With no current context,
                // the base SynchronizationContext queues the handler to the thread pool.
                if (handler.Item2)
                    (SynchronizationContext.Current ?? new SynchronizationContext()).Post(s => handler.Item1(key, sender, args), null);
                else
                    ret = handler.Item1(key, sender, args);
            }
            // The result of the last synchronous handler: if sync A returns x and then sync B
            // returns null, the result is null.
            return ret;
        }
    }

    // Receives the server's messages and hands them to the handlers registered for their type.
    public class DefaultModule : ActionTable
    {
        public void AddSupportedEvent<T, TMsg>(TMsg messageType, ActionHandler handler, bool ifAsync)
        {
            // T is not used; the message type's name becomes the key, such as "TaskChanged".
            Add(messageType.ToString(), handler, ifAsync);
        }

        public void RaiseEvent<T, TMsg>(TMsg messageType, T item)
        {
            // The module itself is the sender; handlers find the message type and the item in the
            // args.
            Perform(messageType.ToString(), this, new MessageReceivedArgs<T, TMsg>(messageType, item));
        }
    }

    public class ModuleInfo
    {
        public ModuleInfo(Type type)
        {
            Type = type;
        }

        public Type Type { get; private set; }
        /// <summary>
        /// Set only by CreateModule(true); a later primary replaces an earlier one.
        /// </summary>
        public IModule PrimaryModule { get; private set; }

        public IModule CreateModule(bool ifPrimary)
        {
            // The type needs a public parameterless constructor and must implement IModule.
            IModule module = (IModule)Activator.CreateInstance(Type);
            if (ifPrimary)
                PrimaryModule = module;
            return module;
        }
    }

    public class ModuleInfoCollection : Dictionary<string, ModuleInfo>
    {
        private static readonly ModuleInfoCollection s_instance = new ModuleInfoCollection();
        /// <summary>
        /// The shared message hub; ServerProvider forwards task messages to it.
        /// </summary>
        public static readonly DefaultModule DefaultModule = new DefaultModule();

        public static ModuleInfoCollection InstanceOf()
        {
            return s_instance;
        }

        // Registers the class under the key of its ModuleAttribute, replacing an earlier registration.
        public void Register(Type moduleType)
        {
            // The type must carry ModuleAttribute; without it the attribute read gives null and
            // reading Key throws.
            this[((ModuleAttribute)Attribute.GetCustomAttribute(moduleType, typeof(ModuleAttribute))).Key] = new ModuleInfo(moduleType);
        }
    }

    public static class Actions
    {
        // Performs the action on the primary module registered under moduleKey; a module that nobody
        // registered or created receives nothing.
        public static System.EventArgs PerformAction<T, TKey>(string moduleKey, TKey key, object sender, System.EventArgs args)
        {
            ModuleInfo info;
            if (!ModuleInfoCollection.InstanceOf().TryGetValue(moduleKey, out info) || info.PrimaryModule == null)
                return null;
            return info.PrimaryModule.PerformAction<T, TKey>(key, sender, args);
        }
    }
}

namespace PELDEBEX.Client.Framework.Business
{
    using PELDEBEX.Client.Task.Components;

    public enum StandardKeys { ItemCreated, ItemUpdated, RaiseDelete, RemoveItem }

    public enum TaskKeys { None, NewTask, ViewHistory, Filter }

    public class QueryParam
    {
        public EntityBase Entity { get; set; }
        public EntityBase ParentEntity { get; set; }
        public EntityLevel Level { get; set; }
    }
}

namespace PELDEBEX.Client.Framework.Generic
{
    [Serializable]
    public class NewEventArgs<T> : System.EventArgs where T : EntityBase
    {
        public NewEventArgs(T item, Guid ownerId, bool ifRemoved)
        {
            Item = item;
            OwnerId = ownerId;
            IfRemoved = ifRemoved;
        }

        public T Item { get; set; }
        public Guid OwnerId { get; private set; }
        public bool IfRemoved { get; private set; }
        /// <summary>
        /// DataTreeList sets this to the panel's image index on each fill.
        /// </summary>
        public int ImageIndex { get; set; }

        public Guid ItemId
        {
            get { return Item.Id; }
        }

        public string UID
        {
            // The Id as text; DataTreeList matches rows by it.
            get { return Item.Id.ToString(); }
        }

        // The list is flat: every row is a top-level row.
        public string ParentID
        {
            get { return string.Empty; }
        }
    }
}

namespace PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs
{
    public class EntityArgs
    {
        public EntityArgs(EntityBase entity, Guid systemId)
        {
            Entity = entity;
            SystemId = systemId;
        }

        public EntityBase Entity { get; private set; }
        public Guid SystemId { get; private set; }

        public EntityType EntityType
        {
            get { return Entity.EntityType; }
        }

        public Guid Id
        {
            get { return Entity.Id; }
        }

        public bool IfSystem
        {
            // True when the entity is a system entity; see EntityItem.SystemId.
            get { return SystemId != Guid.Empty; }
        }
    }

    public class MultiEntityArgs : System.EventArgs
    {
        public MultiEntityArgs(EntityArgs[] entities, EntityArgs parentEntity, EntityRelationType parentRelation)
        {
            Entities = entities;
            ParentEntity = parentEntity;
            ParentRelation = parentRelation;
        }

        public EntityArgs[] Entities { get; private set; }
        public EntityArgs ParentEntity { get; private set; }
        public EntityRelationType ParentRelation { get; private set; }

        public EntityType Type
        {
            // Root when there are no entities.
            get { return Entities.Length > 0 ? Entities[0].EntityType : EntityType.Root; }
        }

        public bool EqualsEntities(EntityArgs[] entities)
        {
            // Order matters and the lengths must match. Entities compare by type and id, so
            // SystemId plays no part.
            return entities.Select(e => e.Entity).SequenceEqual(Entities.Select(e => e.Entity));
        }

        public override bool Equals(object obj)
        {
            var other = obj as MultiEntityArgs;
            // The static Equals copes with either parent being missing; two missing parents count
            // as equal.
            return other != null && EqualsEntities(other.Entities) && Equals(other.ParentEntity?.Entity, ParentEntity?.Entity) && other.ParentRelation == ParentRelation;
        }
    }
}

namespace PELDEBEX.Client.Framework.Default.EventArgs
{
    public class MessageReceivedArgs<T, TMsg> : System.EventArgs
    {
        public MessageReceivedArgs(TMsg messageType, T item)
        {
            MessageType = messageType;
            Item = item;
        }

        public TMsg MessageType { get; private set; }
        public T Item { get; private set; }
    }
}

namespace PELDEBEX.Client.Framework.Tasks
{
    using PELDEBEX.Client.Framework.Business;
    using PELDEBEX.Client.Framework.Generic;

    public abstract class AsyncWorker<TResult, TData>
    {
        public delegate void WorkerExceptionDelegate(object sender, Exception ex);
        public delegate void WorkerCompletedDelegate(object sender, TResult result, TData data);

        public event WorkerExceptionDelegate WorkerException;
        public event WorkerCompletedDelegate WorkerCompleted;

        private readonly Control m_owner;

        protected AsyncWorker(Control owner)
        {
            m_owner = owner;
        }

        protected abstract TResult DoWork(object param, out TData data);

        // Does the work, then reports on the owner's thread: a failure to WorkerException, then the
        // result (default on failure) to onCompleted and to WorkerCompleted.
        public void Run(object param, WorkerCompletedDelegate onCompleted)
        {
            // These defaults stand when DoWork throws; for LoadWorker they are false and a null
            // list.
            TData data = default(TData);
            TResult result = default(TResult);
            Exception error = null;
            try
            {
                // DoWork runs here, on the thread that called Run, and the report follows once it
                // ends.
                result = DoWork(param, out data);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            MethodInvoker report = delegate
            {
                if (error != null && WorkerException != null)
                    WorkerException(this, error);
                // onCompleted runs even after a failure, so it must check its result.
                onCompleted(this, result, data);
                if (WorkerCompleted != null)
                    WorkerCompleted(this, result, data);
            };
            // Invoke blocks the calling thread until the report has run on the owner's thread.
            // When the call is already on that thread, the report runs at once.
            if (m_owner.InvokeRequired)
                m_owner.Invoke(report);
            else
                report();
        }
    }

    public abstract class LoadWorker<T> : AsyncWorker<bool, IList<NewEventArgs<T>>> where T : EntityBase
    {
        protected LoadWorker(Control owner) : base(owner)
        {
        }

        protected abstract IList<NewEventArgs<T>> Load(QueryParam param);

        protected override bool DoWork(object param, out IList<NewEventArgs<T>> data)
        {
            // A null param stays null through the cast, so Load gets null when the panel gives no
            // parameters.
            data = Load((QueryParam)param);
            // Reached only when Load returns; if Load throws, Run keeps its default result, false.
            return true;
        }
    }
}
