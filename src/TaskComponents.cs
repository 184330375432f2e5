/*
 * Loads the tasks a task list shows and supplies the small types and dialogs around that list. The
 * load worker works in three steps. It collects task ids through the item-relation table and
 * widens them for a company. It narrows them by a parent entity and by the TaskFilter that the
 * viewer's filter dialog writes. Only then does it read and wrap each task. The user chooser keeps
 * its list rows in the same order as the array it was given, so rows and user ids map to each
 * other by index. The drag item is marked [Serializable] and bundles a module name with an array
 * of wrapped tasks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Framework.Tasks;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client.Task.Components
{
    public enum EntityLevel { Company, Project }

    /// <summary>
    /// Tells the filter dialog whether to offer a parent. ShowFilter in the viewer adds the parent
    /// combo only when this is true, and keeps a parent only then.
    /// </summary>
    public class TaskFilterEventArgs : System.EventArgs
    {
        public TaskFilterEventArgs(bool ifShowParentCombo)
        {
            IfShowParentCombo = ifShowParentCombo;
        }

        public bool IfShowParentCombo { get; private set; }
    }

    [Serializable]
    public class TaskDragItem
    {
        public TaskDragItem(string viewModule, NewEventArgs<ServerCluster.Task.Task>[] items)
        {
            ViewModule = viewModule;
            Items = items;
        }

        public string ViewModule { get; private set; }
        public NewEventArgs<ServerCluster.Task.Task>[] Items { get; private set; }
    }

    public class QueryFilteredLoadWorker : LoadWorker<ServerCluster.Task.Task>
    {
        public QueryFilteredLoadWorker(Control owner) : base(owner)
        {
        }

        /// <summary>
        /// These are used only when Load gets a null parameter. Entity must be set then, because
        /// Load reads its EntityType at once.
        /// </summary>
        public EntityBase Entity { get; set; }
        public EntityBase ParentEntity { get; set; }

        // The tasks linked to the entity and, with a parent, also to the parent. A company at project level
        // adds its projects' tasks, and in inbox direction its contacts' tasks. The task filter narrows the
        // result; removed tasks never show. Without parameters the worker's Entity and ParentEntity are used.
        protected override IList<NewEventArgs<ServerCluster.Task.Task>> Load(QueryParam param)
        {
            param = param ?? new QueryParam { Entity = Entity, ParentEntity = ParentEntity };
            // A HashSet holds the ids, so a task linked both to a company and to one of its
            // projects or contacts is listed once.
            var ids = new HashSet<Guid>(TaskIds(param.Entity));
            if (param.Entity.EntityType == EntityType.Company)
            {
                if (param.Level == EntityLevel.Project)
                    AddTasksOfCompany(ids, param.Entity, EntityType.Project);
                if (ItemList.Email.CompanyItemDirection == ItemDirection.Inbox)
                    AddTasksOfCompany(ids, param.Entity, EntityType.Contact);
            }
            // The intersections run after the company additions, so a parent narrows the widened
            // set as well. For example, company ids {a,b} plus project ids {c}, intersected with
            // parent ids {b,c,d}, leave {b,c}.
            if (param.ParentEntity != null)
                ids.IntersectWith(TaskIds(param.ParentEntity));
            // The filter is read on every load, so a status or parent saved by the viewer's filter
            // dialog takes effect on the next load without being passed in.
            TaskFilter filter = TaskFilter.InstanceOf();
            if (filter.Parent != null)
                ids.IntersectWith(TaskIds(filter.Parent));
            // A status id of Guid.Empty means no status filter. An id for which Read gives null is
            // skipped rather than wrapped.
            return ids.Select(ServerProvider.Server.TaskDB.Read)
                .Where(t => t != null && !t.IsRemoved && (filter.StatusId == Guid.Empty || t.StatusId == filter.StatusId))
                .Select(t => new NewEventArgs<ServerCluster.Task.Task>(t, t.OwnerId, false)).ToList();
        }

        private static IList<Guid> TaskIds(EntityBase entity)
        {
            return ServerProvider.Server.ItemRelationDB.ListItemIds(entity.EntityType, entity.Id, ItemType.Task);
        }

        /// <summary>
        /// Adds the tasks of each entity of memberType that stands under the company in a BelongsTo
        /// relation. When the company has no such members, nothing is added.
        /// </summary>
        private static void AddTasksOfCompany(HashSet<Guid> ids, EntityBase company, EntityType memberType)
        {
            foreach (Guid id in ServerProvider.Server.EntityRelationDB.ListAllIds(EntityType.Company, company.Id, memberType, EntityRelationType.BelongsTo))
                ids.UnionWith(TaskIds(new EntityBase(memberType, id)));
        }
    }

    public class FrmChooseUser : PELDEBEXDialog
    {
        /// <summary>
        /// The position of each tuple here equals the row index of its name in m_list, and both
        /// SetSelectedUsers and GetSelectedUsers depend on that.
        /// </summary>
        private readonly Tuple<string, Guid>[] m_users;
        private readonly CheckedListBox m_list;

        public FrmChooseUser(Tuple<string, Guid>[] users) : this(users, new CheckedListBox { CheckOnClick = true })
        {
        }

        /// <summary>
        /// The public constructor creates the list and passes it here, so the same control can go
        /// to the base dialog, which hosts it, and also be kept in m_list.
        /// </summary>
        private FrmChooseUser(Tuple<string, Guid>[] users, CheckedListBox list) : base(LanguageService.GetString("Task.Dialog.ChooseUser"), list)
        {
            m_users = users;
            m_list = list;
            list.Items.AddRange(users.Select(u => (object)u.Item1).ToArray());
        }

        /// <summary>
        /// Checks exactly the users whose ids are in userIds and unchecks all others. Ids that
        /// match none of the dialog's users are ignored.
        /// </summary>
        public void SetSelectedUsers(IList<Guid> userIds)
        {
            for (int i = 0; i < m_users.Length; i++)
                m_list.SetItemChecked(i, userIds.Contains(m_users[i].Item2));
        }

        public IList<Guid> GetSelectedUsers()
        {
            // CheckedIndices is in ascending index order, so the ids come back in the order in
            // which the users were given.
            return m_list.CheckedIndices.Cast<int>().Select(i => m_users[i].Item2).ToList();
        }
    }
}

namespace PELDEBEX.Library.FormLibrary
{
    // A dialog with OK and Cancel under its content.
    public class PELDEBEXDialog : Form
    {
        public PELDEBEXDialog(string caption, Control content)
        {
            Text = caption;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 280);
            var ok = new Button { Text = LanguageService.GetString("Common.Button.OK"), DialogResult = DialogResult.OK };
            var cancel = new Button { Text = LanguageService.GetString("Common.Button.Cancel"), DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            // With right-to-left flow the first control added sits at the far right, so Cancel
            // ends up to the right of OK.
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            content.Dock = DockStyle.Fill;
            // The content is added before the button panel. WinForms lays out docked controls from
            // the last added back to the first, so the bottom panel takes its strip first and the
            // filled content gets the rest.
            Controls.Add(content);
            Controls.Add(buttons);
            // Enter and Esc click these buttons, and their DialogResult values close the dialog
            // with OK or Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
