/*
 * Shows the tasks for the entities passed in by the panel's load action, as a tree list built on
 * the generic list panel base. OnLoad stores each new request in m_lastRequest and refreshes.
 * GetLoadWorker reuses one query worker and points it at the requested entity and, in some cases,
 * a requester parent. When a load succeeds, the Filter button's look is updated on the UI thread.
 * GetDataRow turns each task into a DataTable row, making extra server calls for attachments,
 * assignees and linked items. Toolbar buttons act on the current selection through the server task
 * database or the viewer module, then refresh the affected rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraBars;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Task;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Framework.Tasks;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Icon;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Task.Components;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.BasePanels;
using PELDEBEX.Library.FormLibrary;

namespace PELDEBEX.Client.Task.ListPanel
{
    [ModuleAttribute("Task.Module.ListPanel")]
    public sealed partial class ctrlTaskList : BaseListPanel<ServerCluster.Task.Task>
    {
        /// <summary>
        /// Guards the one-time list setup in OnLoad, so LoadData and SetColName run only for the
        /// first load request.
        /// </summary>
        private bool m_isLoaded = false;
        private BarButtonItem FilterButton { get; set; }
        /// <summary>
        /// Created lazily by GetLoadWorker and then reused, so its exception and completion
        /// handlers are attached only once.
        /// </summary>
        private QueryFilteredLoadWorker m_queryWorker = null;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Looks up the viewer module in the module registry on every access. It returns the
        /// existing primary instance, or creates one when there is none yet.
        /// </summary>
        private IModule Viewer
        {
            get
            {
                IModule primary = ModuleInfoCollection.InstanceOf()["Task.Module.Viewer"].PrimaryModule;

                if (primary == null)
                    primary = ModuleInfoCollection.InstanceOf()["Task.Module.Viewer"].CreateModule(true);

                return primary;
            }
        }

        /// <summary>
        /// Relies on m_lastRequest holding at least one entity, because Entities[0] is read without
        /// a check. Only the worker's Entity and ParentEntity change between calls.
        /// </summary>
        protected override LoadWorker<ServerCluster.Task.Task> GetLoadWorker()
        {
            if (m_queryWorker == null)
            {
                m_queryWorker = new QueryFilteredLoadWorker(this);
                m_queryWorker.WorkerException += new AsyncWorker<bool, IList<NewEventArgs<ServerCluster.Task.Task>>>.WorkerExceptionDelegate(m_queryWorker_WorkerException);
                m_queryWorker.WorkerCompleted += new AsyncWorker<bool, IList<NewEventArgs<ServerCluster.Task.Task>>>.WorkerCompletedDelegate(m_queryWorker_WorkerCompleted);
            }
            // A parent entity is passed only when the request comes through a Requestor relation
            // and the parent project does not share items. Otherwise the worker's ParentEntity is
            // reset to null.
            EntityBase requesterEntity = null;
            if (m_lastRequest.ParentRelation == EntityRelationType.Requestor && !ShareItem)
            {
                requesterEntity = m_lastRequest.ParentEntity.Entity;
            }

            // For a Requestor relation whose first entity has IfSystem set, the query uses a new
            // EntityBase of the same type keyed by SystemId. In every other case the first entity
            // is used as is.
            EntityBase entity = m_lastRequest.ParentRelation == EntityRelationType.Requestor && m_lastRequest.Entities[0].IfSystem ? new EntityBase(m_lastRequest.Entities[0].Entity.EntityType, m_lastRequest.Entities[0].SystemId) : m_lastRequest.Entities[0].Entity;
            m_queryWorker.Entity = entity;
            m_queryWorker.ParentEntity = requesterEntity;
            return m_queryWorker;
        }

        private void m_queryWorker_WorkerException(object sender, Exception ex)
        {
            // Any exception from the load worker is shown to the user with its message under a
            // localized caption.
            string caption = LanguageService.GetString("Common.Dialog.12");
            PELDEBEXMessageBox.Show(ex.Message, caption);
        }

        private void m_queryWorker_WorkerCompleted(object sender, bool ifSuccessful, IList<NewEventArgs<ServerCluster.Task.Task>> ret)
        {
            // A failed load leaves the button state as it was. On success, BeginInvoke queues
            // SetButtons on this control's UI thread, since toolbar items must be changed from
            // that thread.
            if (!ifSuccessful)
                return;
            BeginInvoke((MethodInvoker)delegate()
            {
                SetButtons();
            });
        }

        /// <summary>
        /// The Filter button is drawn as a pressed check button whenever the shared TaskFilter is
        /// not at its default, so an active filter stays visible. It reverts to a plain button
        /// otherwise.
        /// </summary>
        private void SetButtons()
        {
            if (TaskFilter.InstanceOf().IsDefault)
            {
                FilterButton.ButtonStyle = BarButtonStyle.Default;
                FilterButton.Down = false;
            }
            else
            {
                FilterButton.ButtonStyle = BarButtonStyle.Check;
                FilterButton.Down = true;
            }
        }

        public ctrlTaskList()
            : base(ServerProvider.Server.TaskDB, ControlIconList.Task, "Task.Module.Viewer", "Task.Module.LogPanel", "Task.Module.ListPanel")
        {
            InitializeComponent();
            // Initialize list's controls (col names, etc)
            InitControls();
            // Register supported action handlers
            RegisterHandlers();
            InitEvents();
        }

        protected override ItemType ItemType
        {
            get
            {
                return ItemType.Task;
            }
        }

        protected override string ItemName
        {
            get
            {
                return LanguageService.GetString("Common.Entity.Task");
            }
        }

        protected override string ItemNamePlural
        {
            get
            {
                return LanguageService.GetString("Common.Entity.TaskPlural");
            }
        }

        /// <summary>
        /// Each bar item is bound to the access right it needs. Only the Filter item is kept,
        /// because SetButtons changes its state later.
        /// </summary>
        private void InitEvents()
        {
            m_lvwList.CompareNodeValues += new CompareNodeValuesEventHandler(m_lvwList_CompareNodeValues);
            FilterButton = AddBarItem(new BarButtonItem(LanguageService.GetString("Task.Bar.Filter")), AccessRight.Read, (i, r) => OnFilter());
            AddBarItem(new BarButtonItem(LanguageService.GetString("Task.Bar.Delete")), AccessRight.RemoveItem, (i, r) => OnRemove());
            AddBarItem(new BarButtonItem(LanguageService.GetString("Task.Bar.Assign")), AccessRight.Edit, (i, r) => OnAssign());
            AddBarItem(new BarButtonItem(LanguageService.GetString("Task.Bar.MarkComplete")), AccessRight.Edit, (i, r) => OnMarkComplete());
            AddBarItem(new BarButtonItem(LanguageService.GetString("Task.Bar.History")), AccessRight.Read, (i, r) => OnShowHistory());
        }

        private void m_lvwList_CompareNodeValues(object sender, DevExpress.XtraTreeList.CompareNodeValuesEventArgs e)
        {
            // Only the Priority column gets custom ordering. Other columns return early and keep
            // the tree list's default comparison.
            if (e.Column != m_lvwList.Columns["Priority"])
                return;
            try
            {
                NewEventArgs<ServerCluster.Task.Task> log1 = m_lvwList.FindArgs(e.Node1);
                NewEventArgs<ServerCluster.Task.Task> log2 = m_lvwList.FindArgs(e.Node2);
                // Orders by the difference of priority icon indexes: icon indexes 3 and 1 give 2,
                // so Node1 sorts after Node2. If a row has no args or no Priority, the exception
                // is swallowed and e.Result stays unchanged.
                e.Result = log1.Item.Priority.IconIndex - log2.Item.Priority.IconIndex;
            }
            catch { }
        }

        /// <summary>
        /// Reports to the base panel that its own filtering is not allowed for this list. Filtering
        /// here goes through the Filter toolbar button and the viewer module.
        /// </summary>
        public override bool IsFilteringAllowed()
        {
            return false;
        }

        protected override void Copy()
        {
            DataObject dataObject = new DataObject();
            // The selected rows are wrapped with the view module in a TaskDragItem and stored
            // under that type as the data format. Passing true to SetDataObject keeps the data on
            // the clipboard after the application exits.
            TaskDragItem item = new TaskDragItem(m_viewModule, m_lvwList.SelectionArgs.ToArray());
            dataObject.SetData(typeof(TaskDragItem), item);
            Clipboard.SetDataObject(dataObject, true);
        }

        public override void RegisterHandlers()
        {
            // Base handlers are registered first, then the panel-specific Load action is mapped to
            // OnLoad.
            base.RegisterHandlers();
            AddSupportedAction("Task.ListPanel.SupportedKeys.Load", OnLoad);
        }

        protected override EventArgs OnItemCreated(string key, object sender, EventArgs e)
        {
            // A direct cast, so an argument of another type throws InvalidCastException. Only a
            // null argument reaches the null check and returns null.
            NewEventArgs<ServerCluster.Task.Task> args = (NewEventArgs<ServerCluster.Task.Task>)e;
            if (args == null)
                return null;
            // Start and end dates are converted to local time before the base class handles the
            // new item.
            args.Item.StartDate = args.Item.StartDate.ToLocalTime();
            args.Item.EndDate = args.Item.EndDate.ToLocalTime();
            return base.OnItemCreated(key, sender, args);
        }

        protected override EventArgs OnItemUpdated(string key, object sender, EventArgs e)
        {
            NewEventArgs<ServerCluster.Task.Task> args = (NewEventArgs<ServerCluster.Task.Task>)e;
            if (args == null)
                return null;
            // Same local-time conversion as for created items, applied before the base update
            // handling.
            args.Item.StartDate = args.Item.StartDate.ToLocalTime();
            args.Item.EndDate = args.Item.EndDate.ToLocalTime();
            return base.OnItemUpdated(key, sender, args);
        }

        private void OnRemove()
        {
            // All-or-nothing ownership check: if any selected task belongs to another user, a
            // message is shown and nothing is deleted. An empty selection passes this check.
            if (Selection.Any(s => s.Item.OwnerId != Global.Global.LoginUserId))
            {
                PELDEBEXMessageBox.Show(LanguageService.GetString("Form.Task.Viewer.frmTaskViewer.ConfirmDelete.Message3"), LanguageService.GetString("Form.Task.Viewer.frmTaskViewer.ConfirmDelete.Caption"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Yes/No/Cancel with the second button (No) as default. Only an explicit Yes deletes.
            if (PELDEBEXMessageBox.Show(LanguageService.GetString("Form.Task.Viewer.frmTaskViewer.ConfirmDelete.Message2"), LanguageService.GetString("Form.Task.Viewer.frmTaskViewer.ConfirmDelete.Caption"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                foreach (var arg in Selection)
                {
                    NewEventArgs<ServerCluster.Task.Task> args = new NewEventArgs<ServerCluster.Task.Task>(arg.Item, arg.Item.OwnerId, true);
                    // For each task the log panel is told about the deletion first, then the task
                    // is deleted on the server. The rows are removed from the list once the loop
                    // ends.
                    Actions.PerformAction<ServerCluster.Task.Task, StandardKeys>("Task.Module.LogPanel", StandardKeys.RaiseDelete, this, args);
                    Server.TaskDB.Delete(arg.Item);
                }
                Remove();
            }            
        }

        private void OnAssign()
        {
            // Same all-or-nothing ownership check as delete: one task owned by someone else blocks
            // the whole assignment.
            if (Selection.Any(s => s.Item.OwnerId != Global.Global.LoginUserId))
            {
                PELDEBEXMessageBox.Show(LanguageService.GetString("Form.Task.Viewer.frmTaskViewer.ConfirmAssign.Message4"), LanguageService.GetString("Form.Task.Viewer.frmTaskViewer.ConfirmAssign.Caption"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            
            // Every user is offered as a name/id pair for the chooser.
            Tuple<string, Guid>[] users = UserDB.ReadAll().Select(x => new Tuple<string, Guid>(x.Name, x.Id)).ToArray();
            using (FrmChooseUser chooseUserForm = new FrmChooseUser(users))
            {
                // The chooser is preselected with the assignees of the first selected task only.
                // First() throws InvalidOperationException if the selection is empty.
                chooseUserForm.SetSelectedUsers(ServerProvider.Server.TaskDB.GetTaskAssignees(Selection.First().Item.Id));
                if (chooseUserForm.ShowDialog(Global.Global.FrmMain) == DialogResult.OK)
                {
                    // The one chosen set of user ids is applied to every selected task the login
                    // user owns. The rows are then refreshed from their args.
                    var selectedIds = chooseUserForm.GetSelectedUsers();
                    foreach (var arg in Selection)
                    {
                        var actionTask = arg.Item;
                        if (actionTask.OwnerId != Global.Global.LoginUserId)
                            continue;
                        Server.TaskDB.UpdateTaskAssigneees(actionTask.Id, selectedIds);
                    }
                    m_lvwList.UpdateArgsRange(Selection, true, true);
                }
            }
        }

        private void OnMarkComplete()
        {
            var taskProperties = ServerProvider.Server.TaskPropertyDB.ReadAll();

            // Picks the first Status property flagged IsCompleted. If none exists, tasks still go
            // to 100 percent but keep their current status.
            TaskProperty status = taskProperties.FirstOrDefault(p => p.PropertyType == TaskPropertyType.Status && p.IsCompleted);
            
            foreach (var arg in Selection)
            {
                ServerCluster.Task.Task task = arg.Item;
                task.PercentComplete = 100;
                // Marks the percent change on the task object before it is sent to Update.
                task.DidPercentCompleteChange = true;
                if (status != null)
                    task.Status = status;
                ServerProvider.Server.TaskDB.Update(task);
                // A history entry is recorded per task, right after its update, under the login
                // user's id.
                ServerProvider.Server.TaskDB.RecordTaskHistory(task, Global.Global.LoginUserId);
            }

            m_lvwList.UpdateArgsRange(Selection, true, true);
        }

        private void OnShowHistory()
        {            
            // Sends one ViewHistory action per selected task. Each iteration resolves the viewer
            // module again.
            foreach(var arg in Selection)
                 Viewer.PerformAction<ServerCluster.Task.Task, TaskKeys>(TaskKeys.ViewHistory, this, arg);
        }

        private void OnFilter()
        {
            // With no request yet, or a request without entities, the filter does nothing.
            if (m_lastRequest == null || m_lastRequest.Entities.FirstOrDefault() == null)
                return;

            // The parent combo in the filter is shown only when the first requested entity is a
            // Contact.
            bool ifShowParentCombo = m_lastRequest.Entities[0].EntityType == EntityType.Contact;

            TaskFilterEventArgs args = new TaskFilterEventArgs(ifShowParentCombo);
            Viewer.PerformAction<ServerCluster.Task.Task, TaskKeys>(TaskKeys.Filter, this, args);
        }
        
        private bool ShareItem
        {
            get
            {
                // True only when the last request's parent is a Project whose ShareItems is set.
                // The project is read from ProjectDB on every access, and ParentEntity is assumed
                // non-null.
                if (m_lastRequest != null && m_lastRequest.ParentEntity.EntityType == EntityType.Project)
                {
                    Guid projectID = m_lastRequest.ParentEntity.Id;
                    ProjectItem projectItem = ProjectDB.ProjectFromProjectId(projectID);
                    return projectItem.ShareItems;
                }
                return false;
            }
        }

        #region Event handlers

        private EventArgs OnLoad(string key, object sender, EventArgs e)
        {
            // The list data source and column captions are set up on the first load request only.
            if (!m_isLoaded)
            {
                m_lvwList.LoadData(this);
                SetColName();
                m_isLoaded = true;
            }

            // A direct cast: the load action must pass MultiEntityArgs.
            MultiEntityArgs args = (MultiEntityArgs)e;

            // A request equal to the previous one is ignored, so repeated identical requests do
            // not reload the list.
            if (m_lastRequest != null && args.Equals(m_lastRequest))
                return null;

            m_lastRequest = args;

            // A request with no entities is still stored, which lets OnFilter return early, but it
            // triggers no refresh.
            if (args.Entities.Length > 0)
            {
                RefreshData();
            }
            return null;
        }

        #endregion

        #region Handling details

        /// <summary>
        /// Under this function we will get the required DataColumn. At last Get all collections of added column.
        /// </summary>
        /// <returns></returns>
        public override DataTable GetDataTable()
        {
            // These column names are shared keys for GetDataRow, CustomizeColumns, SetColName and
            // the Priority sort handler. Renaming one means changing it in all of them. UID is the
            // primary key.
            DataTable table = new DataTable("TaskLog");
            table.PrimaryKey = new DataColumn[] { table.Columns.Add("UID", typeof(string)) };
            table.Columns.Add("ParentID", typeof(string));
            table.Columns.Add("ImageIndex", typeof(int));
            table.Columns.Add("Task", typeof(Image));
            table.Columns.Add("Attachment", typeof(Image));
            table.Columns.Add("Priority", typeof(Image));
            table.Columns.Add("Subject", typeof(string));
            table.Columns.Add("StartDate", typeof(DateTime));
            table.Columns.Add("DueDate", typeof(DateTime));
            table.Columns.Add("AssignedTo", typeof(string));
            table.Columns.Add("Type", typeof(string));
            // Status holds the status property's Guid. The image-combo column set up in
            // CustomizeColumns maps that id to a name and an icon.
            table.Columns.Add("Status", typeof(Guid));
            table.Columns.Add("Progress", typeof(float));
            table.Columns.Add("LinkedTo", typeof(string));
            return table;
        }

        protected override bool DrawIcon(TreeListColumn treeListColumn)
        {
            // The row icon is drawn only in the Task column.
            return treeListColumn.FieldName == "Task";
        }

        /// <summary>
        /// Makes several server calls per row: HasAttachments, GetTaskAssignees, one UserFromUserId
        /// per assignee, plus the relation lookups in PopulateLinkedTo. Loading many tasks
        /// multiplies these calls.
        /// </summary>
        public override bool GetDataRow(NewEventArgs<ServerCluster.Task.Task> log, DataRow row)
        {
            row["UID"] = log.UID;
            row["ParentID"] = log.ParentID;
            row["ImageIndex"] = log.ImageIndex;
            row["Task"] = ControlIconList.ImageList.Images[ControlIconList.Task];
            row["Subject"] = log.Item.Subject;

            // A date whose year is not after the year of SqlMinimumDateTime counts as unset, and
            // its cell is left as DBNull.
            if (log.Item.StartDate.Year > ServerCluster.Common.Constants.SqlMinimumDateTime.Year)
                row["StartDate"] = log.Item.StartDate.ToLocalTime();

            if (log.Item.EndDate.Year > ServerCluster.Common.Constants.SqlMinimumDateTime.Year)
                row["DueDate"] = log.Item.EndDate.ToLocalTime();

            row["Progress"] = log.Item.PercentComplete;    

            if (ServerProvider.Server.TaskDB.HasAttachments(log.Item.Id))
                row["Attachment"] = ControlIconList.ImageList.Images[ControlIconList.Attachment];

            // The cell stores StatusId, not the status object, matching the combo item values
            // built in CustomizeColumns.
            if (log.Item.Status != null)
                row["Status"] = log.Item.StatusId;

            if (log.Item.Priority != null)
                row["Priority"] = ControlIconList.TaskPriorityIcons.Images[log.Item.Priority.IconIndex];

            if (log.Item.Type != null)
                row["Type"] = log.Item.Type.Name;

            IList<Guid> assignedToIds = ServerProvider.Server.TaskDB.GetTaskAssignees(log.Item.Id);
			// Assignee names are sorted before joining, so users named "beta" and "alpha" show as
			// "alpha, beta". UserFromUserId must resolve every assignee id.
			var assignedTo = assignedToIds.Select(id => UserDB.UserFromUserId(id).Name)
                .OrderBy(name => name);
            row["AssignedTo"] = string.Join(", ", assignedTo.ToArray());

            row["LinkedTo"] = PopulateLinkedTo(log.Item);

            return true;
        }

        /// <summary>
        /// Collects the left side of each relation stored for the task and resolves it to an item
        /// name. Items that no longer resolve are skipped. Names are joined with a bare comma, and
        /// any exception yields an empty string.
        /// </summary>
        private string PopulateLinkedTo(ServerCluster.Task.Task task)
        {
            try
            {
                List<string> names = new List<string>();
                var relations = ServerProvider.Server.ItemRelationDB.ListAll(ItemType.Task, task.Id);
                List<EntityBase> linkedEntities = new List<EntityBase>();
                foreach (ItemRelation link in relations)
                {
                    linkedEntities.Add(new EntityBase(link.LeftType, link.LeftId));
                }
                foreach (EntityBase item in linkedEntities)
                {
                    IEntityItem linkedItem = CommonDB.GetEntityItem(item);
                    if (linkedItem == null)
                        continue;
                    else
                        names.Add(linkedItem.Name);
                }
                return string.Join(",", names.ToArray());
            }
            catch (Exception)
            {
                return string.Empty;
            }

        }

        public override void CustomizeColumns()
        {
            CustomizeImageColumn("Task");
            CustomizeImageColumn("Attachment");
            CustomizeImageColumn("Priority");
            // Enabling sort on Priority is what lets m_lvwList_CompareNodeValues order it by icon
            // index.
            m_lvwList.Columns["Priority"].OptionsColumn.AllowSort = true;
            CustomizeProgressColumn("Progress", LanguageService.GetString("Task.Column.Progress"));
            m_lvwList.Columns["Subject"].Caption = LanguageService.GetString("Task.Column.Subject");
            m_lvwList.Columns["Subject"].Width = 200;
            m_lvwList.Columns["AssignedTo"].Caption = LanguageService.GetString("Task.Column.AssignedTo");
            m_lvwList.Columns["AssignedTo"].Width = 200;
            m_lvwList.Columns["Type"].Caption = LanguageService.GetString("Task.Column.Type");
            m_lvwList.Columns["Type"].Width = 80;
            CustomizeDateColumn("StartDate", "Task.Column.StartDate");
            CustomizeDateColumn("DueDate", "Task.Column.DueDate");
            // The list opens sorted by due date, newest first.
            m_lvwList.Columns["DueDate"].SortOrder = SortOrder.Descending;

            // One combo item per Status property, holding its name, Id as the value and IconIndex
            // as the image. A row's StatusId is shown through these items.
            var taskProperty = ServerProvider.Server.TaskPropertyDB.ReadAll().Where(t => t.PropertyType == TaskPropertyType.Status).ToList();
            List<DevExpress.XtraEditors.Controls.ImageComboBoxItem> items = new List<DevExpress.XtraEditors.Controls.ImageComboBoxItem>();
            for (int i = 0; i < taskProperty.Count; i++)
                items.Add(new DevExpress.XtraEditors.Controls.ImageComboBoxItem(taskProperty[i].Name, taskProperty[i].Id, taskProperty[i].IconIndex));
            CustomizeImageListColumn("Status", ControlIconList.TaskStatusIcons, items, LanguageService.GetString("Task.Column.Status"));
            m_lvwList.Columns["Status"].Width = 90;

            m_lvwList.Columns["LinkedTo"].Caption = LanguageService.GetString("Task.Column.LinkedTo");
        }
        /// <summary>
        /// Reapplies the captions of four columns. OnLoad calls it once, right after LoadData.
        /// </summary>
        protected override void SetColName()
        {
            m_lvwList.Columns["StartDate"].Caption = LanguageService.GetString("Task.Column.StartDate");
            m_lvwList.Columns["AssignedTo"].Caption = LanguageService.GetString("Task.Column.AssignedTo");
            m_lvwList.Columns["Type"].Caption = LanguageService.GetString("Task.Column.Type");
            m_lvwList.Columns["LinkedTo"].Caption = LanguageService.GetString("Task.Column.LinkedTo");
        }
        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, if one was created, before the base class releases
            // its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ctrlTaskList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ctrlTaskList";
            this.Size = new System.Drawing.Size(605, 361);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
