/*
 * Shows the tasks linked to the currently selected entity as a list panel built on BaseListPanel.
 * OnEntitiesSelected stores the incoming request in m_lastRequest, shows or hides the level menu,
 * restores the saved entity level and calls RefreshData. The load goes through
 * QueryFilteredLoadWorker with the QueryParam from GetLoadParam, and each loaded task becomes a
 * row through GetDataRow, using the schema from GetDataTable. Toolbar items from Initialize switch
 * between company and project level, assign users, mark tasks complete, and open or create tasks,
 * acting on Selection. TaskChanged messages cause a reload only when one of the changed task's
 * relations points at the shown entity, its parent, or one of the shown company's contacts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTreeList.Columns;
using log4net;
using PELDEBEX.Client.Access.Cache;
using Shared = PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Framework.Tasks;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Icon;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Task.Components;
using PELDEBEX.Library.BasePanels;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Task;

namespace PELDEBEX.Client.Task.ListPanel
{
    /// <summary>
    /// Registers the panel under the same module name that is passed as the last string to the base
    /// constructor.
    /// </summary>
    [ModuleAttribute("Task.Module.ListPanel")]
    public sealed class CtrlTaskList : BaseListPanel<ServerCluster.Task.Task>
    {
        /// <summary>
        /// Used by OnTaskChanged to log exceptions raised while checking relations.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created on first use by GetLoadWorker and reused for every later load.
        /// </summary>
        private QueryFilteredLoadWorker loadWorker;
        private BarButtonItem filterButton;
        private BarSubItem levelMenu;
        private BarCheckItem companyLevelItem;

        private BarCheckItem projectLevelItem;

        /// <summary>
        /// Current company or project level. It is written through SetEntityLevel so that the menu
        /// caption and the saved configuration stay in step with it.
        /// </summary>
        private EntityLevel entityLevel;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Looks up the module info keyed by wDKvRXmjv(0) and returns its PrimaryModule, or creates
        /// one with CreateModule(true) when there is none. OpenSelectedTasks and CreateNewTask send
        /// their actions to this module.
        /// </summary>
        IModule GetTaskModule()
        {
            return (ModuleInfoCollection.InstanceOf()[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(0)].PrimaryModule)
                ?? ModuleInfoCollection.InstanceOf()[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(0)].CreateModule(true);
        }

        #region Overrides of BaseListPanel
        protected override LoadWorker<ServerCluster.Task.Task> GetLoadWorker()
        {
            // The null-coalescing assignment creates the worker once, passing this panel, and
            // returns the same instance on later calls.
            return loadWorker ?? (loadWorker = new QueryFilteredLoadWorker(this));
        }

        /// <summary>
        /// Builds the server query from m_lastRequest using only Entities[0], so it needs at least
        /// one entity. OnEntitiesSelected only refreshes when the entity list is non-empty. Level
        /// comes from the stored entity level, so a level change followed by RefreshData queries at
        /// the new level.
        /// </summary>
        protected override QueryParam GetLoadParam()
        {
            EntityBase parentEntity = null;
            // A parent is passed only for LinkedTo requests whose parent is not a project that
            // shares items. When the parent project has ShareItems set, ParentEntity stays null.
            if (m_lastRequest.ParentRelation == EntityRelationType.LinkedTo && !ParentProjectSharesItems())
            {
                parentEntity = m_lastRequest.ParentEntity.Entity;
            }

            EntityBase entity;
            // For a LinkedTo request whose first entity is flagged IfSystem, the query uses a new
            // EntityBase with the same entity type and the entity's SystemId in place of its own
            // id.
            if (m_lastRequest.ParentRelation == EntityRelationType.LinkedTo && m_lastRequest.Entities[0].IfSystem)
            {
                entity = new EntityBase(m_lastRequest.Entities[0].Entity.EntityType, m_lastRequest.Entities[0].SystemId);
            }
            else
            {
                entity = m_lastRequest.Entities[0].Entity;
            }
            QueryParam param = new QueryParam
            {
                Entity = entity,
                ParentEntity = parentEntity,
                Level = GetEntityLevel()
            };
            return param;
        }

        /// <summary>
        /// Runs after each load so the filter button reflects the current TaskFilter state.
        /// </summary>
        protected override void OnLoadCompleted()
        {
            UpdateFilterButton();
        }

        /// <summary>
        /// When TaskFilter is not at its default, the button becomes a pressed check button;
        /// otherwise it returns to a plain, unpressed button.
        /// </summary>
        private void UpdateFilterButton()
        {
            if (TaskFilter.InstanceOf().IsDefault)
            {
                GetFilterButton().ButtonStyle = BarButtonStyle.Default;

                GetFilterButton().Down = false;
            }
            else
            {
                GetFilterButton().ButtonStyle = BarButtonStyle.Check;

                GetFilterButton().Down = true;
            }
        }

        protected override ItemType ItemType
        {
            get { return ItemType.Task; }
        }

        protected override string ItemName
        {
            get { return LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(130)); }
        }

        protected override string ItemNamePlural
        {
            get
            {
                return LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(170));
            }
        }

        #endregion

        /// <summary>
        /// Initialize must run before anything calls SetEntityLevel, because that method reads the
        /// level menu and level items that Initialize creates.
        /// </summary>
        public CtrlTaskList()
            : base(ServerProvider.Server.TaskDB, ControlIconList.Task, "Task.Module.Viewer", "Task.Module.LogPanel", "Task.Module.ListPanel")
        {
            InitializeComponent();
            InitControls();
            Initialize();
            RegisterHandlers();
        }

        private void Initialize()
        {
            // The filter button gets no click handler (null); only UpdateFilterButton changes how
            // it looks.
            SetFilterButton(AddBarItem(new BarButtonItem(LanguageService.GetString("Task.Bar.Filter")), AccessRight.Read, null));
            SetLevelMenu(AddBarItem(new BarSubItem(LanguageService.GetString("Task.Bar.Level")), AccessRight.Read, null));
            // The extra GetLevelMenu() argument places the company and project check items inside
            // the level sub-menu rather than on the bar itself.
            SetCompanyLevelItem(AddBarItem(new BarCheckItem(LanguageService.GetString("Task.Bar.CompanyLevel"), ControlIconList.Company), AccessRight.Read, OnCompanyLevelClicked, GetLevelMenu()));
            SetProjectLevelItem(AddBarItem(new BarCheckItem(LanguageService.GetString("Task.Bar.ProjectLevel"), ControlIconList.Project), AccessRight.Read, OnProjectLevelClicked, GetLevelMenu()));
            // Assign, mark-complete and new need Edit rights; open, filter and level need only
            // Read.
            AddBarItem(new BarButtonItem(LanguageService.GetString("Task.Bar.Assign")), AccessRight.Edit, (i, r) => AssignUsers());
            AddBarItem(new BarButtonItem(LanguageService.GetString("Task.Bar.MarkComplete")), AccessRight.Edit, (i, r) => MarkCompleted());
            AddBarItem(new BarButtonItem(LanguageService.GetString("Task.Bar.Open")), AccessRight.Read, (i, r) => OpenSelectedTasks());
            AddBarItem(new BarButtonItem(LanguageService.GetString("Task.Bar.New")), AccessRight.Edit, (i, r) => CreateNewTask());
        }

        #region Properties

        private BarButtonItem GetFilterButton()
        {
            return filterButton;
        }

        private void SetFilterButton(BarButtonItem value)
        {
            filterButton = value;
        }

        private BarSubItem GetLevelMenu()
        {
            return levelMenu;
        }

        private void SetLevelMenu(BarSubItem value)
        {
            levelMenu = value;
        }

        private BarCheckItem GetCompanyLevelItem()
        {
            return companyLevelItem;
        }

        private void SetCompanyLevelItem(BarCheckItem value)
        {
            companyLevelItem = value;
        }

        private BarCheckItem GetProjectLevelItem()
        {
            return projectLevelItem;
        }

        private void SetProjectLevelItem(BarCheckItem value)
        {
            projectLevelItem = value;
        }
        private EntityLevel GetEntityLevel()
        {
            return entityLevel;
        }

        /// <summary>
        /// Stores the level and copies the caption and image of the matching check item onto the
        /// level menu. For any other level the menu keeps its previous caption. It then saves the
        /// level for m_lastRequest.Type, so m_lastRequest must already be set.
        /// </summary>
        private void SetEntityLevel(EntityLevel value)
        {
            entityLevel = value;
            if (entityLevel == EntityLevel.Company)
            {
                GetLevelMenu().Caption = GetCompanyLevelItem().Caption;
                GetLevelMenu().ImageIndex = GetCompanyLevelItem().ImageIndex;
            }
            else if (entityLevel == EntityLevel.Project)
            {
                GetLevelMenu().Caption = GetProjectLevelItem().Caption;
                GetLevelMenu().ImageIndex = GetProjectLevelItem().ImageIndex;
            }

            // Saved per entity type, so OnEntitiesSelected restores this level the next time an
            // entity of the same type is selected.
            ItemList.Task.SetEntityLevel(m_lastRequest.Type, entityLevel);
            ItemList.InstanceOf().SaveConfig();
        }
        #endregion Properties

        #region Message Handler
        private void OnCompanyLevelClicked(BarItem item, AccessRight right)
        {
            ChangeEntityLevel(EntityLevel.Company);
        }

        private void OnProjectLevelClicked(BarItem item, AccessRight right)
        {
            ChangeEntityLevel(EntityLevel.Project);
        }

        /// <summary>
        /// Sets and saves the new level, reloads so GetLoadParam sends it to the server, then
        /// returns keyboard focus to the list.
        /// </summary>
        private void ChangeEntityLevel(EntityLevel level)
        {
            SetEntityLevel(level);

            ItemList.Task.SetEntityLevel(m_lastRequest.Type, level);
            ItemList.InstanceOf().SaveConfig();

            RefreshData();

            m_lvwList.Focus();
        }
        #endregion Message Handler
        public override bool IsFilteringAllowed()
        {
            return false;
        }

        /// <summary>
        /// Places a TaskDragItem with the view module and the selected rows on the clipboard, using
        /// its type as the data format. Passing true keeps the data on the clipboard after the
        /// application exits.
        /// </summary>
        protected override void Copy()
        {
            var dataObject = new DataObject();
            var item = new TaskDragItem(m_viewModule, m_lvwList.SelectionArgs.ToArray());
            dataObject.SetData(typeof(TaskDragItem), item);
            Clipboard.SetDataObject(dataObject, true);
        }
        /// <summary>
        /// The base registrations run first; then the panel subscribes to TaskChanged on the
        /// default module and maps action wDKvRXmjv(1230) to OnEntitiesSelected.
        /// </summary>
        public override void RegisterHandlers()
        {
            base.RegisterHandlers();

            ModuleInfoCollection.DefaultModule.AddSupportedEvent<ServerCluster.Task.Task, TaskMessageType>(TaskMessageType.TaskChanged,
                OnTaskChanged,
                false
            );

            AddSupportedAction(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1230), OnEntitiesSelected, false);
        }


        #region Event Handlers
        /// <summary>
        /// Returns null on every path. With no request, no entities, or arguments of another type,
        /// it does nothing. Otherwise it lists the changed task's relations and reloads once if any
        /// of them matches. Exceptions from the server calls are logged rather than passed on.
        /// </summary>
        private EventArgs OnTaskChanged(string key, object sender, EventArgs e)
        {
            if (m_lastRequest == null || m_lastRequest.Entities.Length == 0)
            {
                return null;
            }

            var entityEventArg = e as MessageReceivedArgs<ServerCluster.Task.Task, TaskMessageType>;
            if (entityEventArg == null)
            {
                return null;
            }

            try
            {
                bool update = false;
                var relations = Server.ItemRelationDB.ListAll(ItemType.Task, entityEventArg.Item.Id);
                foreach (var rel in relations)
                {
                    // A match occurs when the relation's left side equals the request's parent
                    // entity (if there is one) or the first shown entity, comparing both id and
                    // type.
                    if ((m_lastRequest.ParentEntity != null && m_lastRequest.ParentEntity.Id == rel.LeftId && m_lastRequest.ParentEntity.EntityType == rel.LeftType)
                        || (m_lastRequest.Entities[0].Id == rel.LeftId && m_lastRequest.Entities[0].EntityType == rel.LeftType))
                    {
                        update = true;
                        break;
                    }
                    // When a company is shown and the email company item direction is Inbox, a
                    // relation pointing at any contact that belongs to that company also counts.
                    // For example, a task related to contact K is reloaded if K is among the
                    // company's BelongsTo contacts. The contact ids are fetched again for each
                    // relation checked.
                    if (m_lastRequest.Entities[0].EntityType == EntityType.Company &&
                        ItemList.Email.CompanyItemDirection == ItemDirection.Inbox)
                    {
                        var contactIds = Server.EntityRelationDB.ListAllIds(EntityType.Company, m_lastRequest.Entities[0].Id, EntityType.Contact, EntityRelationType.BelongsTo);
                        foreach (var contactId in contactIds)
                        {
                            if (rel.LeftType == EntityType.Contact && rel.LeftId == contactId)
                            {
                                update = true;
                                break;
                            }
                        }
                    }
                    // The inner break only leaves the contact loop, so this break is needed to
                    // stop scanning the remaining relations.
                    if (update)
                    {
                        break;
                    }
                }

                if (update)
                    RefreshData();
            }
            catch (Exception ex)
            {
                Logger.Error(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1300), ex);
            }

            return null;
        }

        /// <summary>
        /// Converts the new task's start and end dates to local time before the base class handles
        /// it. Arguments of another type return null without calling the base.
        /// </summary>
        protected override EventArgs OnItemCreated(string key, object sender, EventArgs e)
        {
            var param = e as NewEventArgs<ServerCluster.Task.Task>;
            if (param == null)
                return null;

            param.Item.StartDate = param.Item.StartDate.ToLocalTime();
            param.Item.EndDate = param.Item.EndDate.ToLocalTime();

            return base.OnItemCreated(key, sender, param);
        }

        /// <summary>
        /// Applies the same local-time conversion to updated tasks before the base handling.
        /// </summary>
        protected override EventArgs OnItemUpdated(string key, object sender, EventArgs e)
        {
            var param = e as NewEventArgs<ServerCluster.Task.Task>;
            if (param == null)
                return null;

            param.Item.StartDate = param.Item.StartDate.ToLocalTime();
            param.Item.EndDate = param.Item.EndDate.ToLocalTime();

            return base.OnItemUpdated(key, sender, param);
        }
        #endregion Event Handlers

        #region Overrides of DataControlBase

        /// <summary>
        /// Refuses with a message box unless the user has RemoveItem rights on every selected row.
        /// It then asks a Yes/No/Cancel question with the second button as default, and only Yes
        /// removes anything. Returns true after Yes and false otherwise.
        /// </summary>
        protected override bool OnRemove()
        {
            if (!Shared.PermissionDB.IsAuthorized(Selection.ToArray(), AccessRight.RemoveItem))
            {

                PELDEBEXMessageBox.Show(LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1350)), LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1418)),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                return false;
            }

            if (PELDEBEXMessageBox.Show(LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1484)), LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1594)),
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                foreach (var args in Selection)
                {

                    // Removes only the link between the first shown entity and the task. The task
                    // itself stays as long as other relations exist.
                    ServerProvider.Server.ItemRelationDB.Delete(m_lastRequest.Entities[0].Entity.EntityType, m_lastRequest.Entities[0].Entity.Id, ItemType, args.ItemId);

                    var relations = ServerProvider.Server.ItemRelationDB.ListAll(ItemType, args.Item.Id);

                    // With no relations left, the task is announced through the RemoveItem action
                    // and marked as removed on the server. For example, a task linked to a company
                    // and a project keeps existing after removal from the company, and is removed
                    // only when later unlinked from the project as well.
                    if (relations.Count == 0)
                    {
                        var e = new NewEventArgs<ServerCluster.Task.Task>(args.Item, args.Item.OwnerId, true);
                        Actions.PerformAction<ServerCluster.Task.Task, StandardKeys>(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(40), StandardKeys.RemoveItem, this, e);

                        Server.TaskDB.MarkAsRemoved(args.Item.Id);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Works only if the login user owns every selected task; otherwise it shows a message and
        /// changes nothing. Users are offered as name and id pairs.
        /// </summary>
        private void AssignUsers()
        {
            if (Selection.Any(s => s.Item.OwnerId != Global.Global.LoginUserId))
            {
                PELDEBEXMessageBox.Show(LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1702)), LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1812)),
                         MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                var users = Shared.UserDB.ReadAll().Select(x => new Tuple<string, Guid>(x.Name, x.Id)).ToArray();

                using (var chooseUserForm = new FrmChooseUser(users))
                {
                    // The dialog starts with the assignees of the first selected task only, even
                    // when several tasks are selected.
                    chooseUserForm.SetSelectedUsers(Server.TaskDB.GetTaskAssignees(Selection.First().Item.Id));
                    if (chooseUserForm.ShowDialog(Global.Global.FrmMain) == DialogResult.OK)
                    {
                        // The chosen user set replaces the assignees of every selected task, each
                        // again checked for ownership before the update.
                        IList<Guid> selectedUserIds = chooseUserForm.GetSelectedUsers();

                        foreach (NewEventArgs<ServerCluster.Task.Task> args in Selection)
                        {
                            var item = args.Item;

                            if (item.OwnerId == Global.Global.LoginUserId)
                                Server.TaskDB.UpdateTaskAssigneees(item.Id, selectedUserIds);
                        }

                        // Redraws the affected rows so the assignee column shows the new names.
                        m_lvwList.UpdateArgsRange(Selection, true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Marks each selected task complete. It picks the first ProgressUnit property flagged
        /// IsCompleted as the new status, if one exists.
        /// </summary>
        private void MarkCompleted()
        {
            IList<TaskProperty> taskProperties = ServerProvider.Server.TaskPropertyDB.ReadAll();
            TaskProperty completedProgressUnit = taskProperties.FirstOrDefault(p => p.PropertyType == TaskPropertyType.ProgressUnit && p.IsCompleted);

            foreach (NewEventArgs<ServerCluster.Task.Task> args in Selection)
            {
                ServerCluster.Task.Task item = args.Item;
                // Percent is set to 100, and DidPercentCompleteChange is set along with it.
                item.PercentComplete = 100;
                item.DidPercentCompleteChange = true;

                if (completedProgressUnit != null)
                    item.Status = completedProgressUnit;

                // The task returned by the server replaces the row's item. The history entry is
                // then recorded with the locally modified item and the login user.
                args.Item = Server.TaskDB.Update(item);
                ServerProvider.Server.TaskDB.RecordTaskHistory(item, Global.Global.LoginUserId);
            }


            // Refreshes every selected row after all updates have been sent.
            m_lvwList.UpdateArgsRange(Selection, true, true);
        }

        /// <summary>
        /// Sends one TaskKeys.None action per selected row to the task module.
        /// </summary>
        private void OpenSelectedTasks()
        {
            foreach (var args in Selection)
                GetTaskModule().PerformAction<ServerCluster.Task.Task, TaskKeys>(TaskKeys.None, this, args);
        }

        /// <summary>
        /// Does nothing unless there is a request with at least one entity. The NewTask action is
        /// sent with null arguments.
        /// </summary>
        private void CreateNewTask()
        {
            if (m_lastRequest == null || m_lastRequest.Entities.FirstOrDefault() == null)
            {
                return;
            }

            GetTaskModule().PerformAction<ServerCluster.Task.Task, TaskKeys>(TaskKeys.NewTask, this, null);

        }

        /// <summary>
        /// Reads the parent project's ShareItems flag when the request's parent is a project; for
        /// any other parent, or no request, it returns false.
        /// </summary>
        private bool ParentProjectSharesItems()
        {
            if (m_lastRequest != null && m_lastRequest.ParentEntity.EntityType == EntityType.Project)
            {
                var id = m_lastRequest.ParentEntity.Id;
                var project = Shared.ProjectDB.ProjectFromProjectId(id);

                return project.ShareItems;
            }
            return false;
        }
        #endregion Overrides of BaseListPanel
        #region Event Handlers

        /// <summary>
        /// On the first call it loads the list and column captions once. It ignores a request equal
        /// to the previous one, and also one with the same entities when neither the new nor the
        /// old parent is a project. The same entities under a different project parent therefore
        /// still reload. Returns null on every path.
        /// </summary>
        private EventArgs OnEntitiesSelected(string key, object sender, EventArgs e)
        {
            if (!isLoaded)
            {
                m_lvwList.LoadData(this);
                SetColName();

                isLoaded = true;
            }

            var param = e as MultiEntityArgs;

            if (m_lastRequest != null)
            {
                if (param.Equals(m_lastRequest))
                {
                    return null;
                }

                // Both parent types are checked, so switching between a project parent and any
                // other parent always passes through to a reload.
                if (param.ParentEntity?.EntityType != EntityType.Project && m_lastRequest.ParentEntity?.EntityType != EntityType.Project)
                    if (param.EqualsEntities(m_lastRequest.Entities))
                        return null;
            }

            m_lastRequest = param;

            if (m_lastRequest != null)
            {
                // The level menu only appears for companies; for other types it is hidden but the
                // saved level is still applied.
                GetLevelMenu().Visibility = m_lastRequest.Type == EntityType.Company ? BarItemVisibility.Always : BarItemVisibility.Never;
                SetEntityLevel(ItemList.Task.GetEntityLevel(m_lastRequest.Type));
            }

            // An empty entity list is still stored as the last request, but nothing is loaded.
            if (m_lastRequest.Entities.Length > 0)
                RefreshData();

            return null;
        }

        /// <summary>
        /// Set after the first OnEntitiesSelected call so the list layout and captions are set up
        /// only once.
        /// </summary>
        private bool isLoaded;

        #endregion Event Handlers
        #region Remote Data Table Methods

        /// <summary>
        /// Defines the row schema that GetDataRow fills. The first string column is the primary key
        /// and receives each row's UID. Int columns hold icon indices, Image columns hold icons,
        /// DateTime columns hold dates, and the float column holds percent complete. The same
        /// wDKvRXmjv keys are used in GetDataRow, CustomizeColumns and SetColName, so they must
        /// change together.
        /// </summary>
        public override DataTable GetDataTable()
        {
            var table = new DataTable(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1920));


            table.PrimaryKey = new[] { table.Columns.Add(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1938), typeof(string)) };
            table.Columns.Add(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1948), typeof(string));
            table.Columns.Add(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1968), typeof(int));
            table.Columns.Add(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1992), typeof(System.Drawing.Image));
            table.Columns.Add(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2004), typeof(System.Drawing.Image));
            table.Columns.Add(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2028), typeof(int));
            table.Columns.Add(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2056), typeof(string));
            table.Columns.Add(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2076), typeof(string));
            table.Columns.Add(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2094), typeof(DateTime));
            table.Columns.Add(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2116), typeof(DateTime));
            table.Columns.Add(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2134), typeof(string));
            table.Columns.Add(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2146), typeof(int));
            table.Columns.Add(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2170), typeof(string));
            table.Columns.Add(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2186), typeof(float));
            table.Columns.Add(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2206), typeof(string));
            table.Columns.Add(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2230), typeof(string));

            return table;
        }

        /// <summary>
        /// Only the column that GetDataRow fills with the task icon image is drawn as an icon.
        /// </summary>
        protected override bool DrawIcon(TreeListColumn treeListColumn)
        {
            return treeListColumn.FieldName == H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1992);
        }

        /// <summary>
        /// Fills one row per task and always returns true. Cells with no data stay DBNull: dates
        /// whose local year is not after Constants.SqlMinimumDateTime.Year, the attachment icon
        /// when there are no attachments, and status, priority or type when they are null.
        /// </summary>
        public override bool GetDataRow(NewEventArgs<ServerCluster.Task.Task> log, DataRow row)
        {
            row[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1938)] = log.UID;
            row[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1948)] = log.ParentID;
            row[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1968)] = log.ImageIndex;
            row[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1992)] = ControlIconList.ImageList.Images[ControlIconList.Task];
            row[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2076)] = log.Item.Subject;

            DateTime startDate = log.Item.StartDate.ToLocalTime();
            if (startDate.Year > Constants.SqlMinimumDateTime.Year)
                row[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2094)] = startDate;
            DateTime endDate = log.Item.EndDate.ToLocalTime();
            if (endDate.Year > Constants.SqlMinimumDateTime.Year)
                row[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2116)] = endDate;
            row[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2186)] = log.Item.PercentComplete;

            // Calls the server once per row to check for attachments.
            if (ServerProvider.Server.TaskDB.HasAttachments(log.Item.Id))
                row[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2004)] = ControlIconList.ImageList.Images[ControlIconList.Attachment];

            if (log.Item.Status != null)
            {
                row[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2146)] = log.Item.Status.IconIndex;
                row[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2170)] = log.Item.Status.Name;
            }

            if (log.Item.Priority != null)
            {
                row[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2028)] = log.Item.Priority.IconIndex;
                row[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2056)] = log.Item.Priority.Name;
            }

            if (log.Item.Type != null)
                row[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2134)] = log.Item.Type.Name;

            // User ids are resolved to names and unresolved ids are dropped, keeping the
            // assignment order. For example, ids [u1, u2, u3] where u2 is not found give the names
            // of u1 and u3 joined with the wDKvRXmjv(2250) separator.
            var assignedToNames = log.Item.AssignedTo
                .Select(e => Shared.CommonDB.GetEntityItem(new EntityBase(EntityType.User, e)))
                .Where(e => e != null)
                .Select(e => e.Name)
                .ToArray();

            row[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2206)] = string.Join(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2250), assignedToNames);


            // Linked entities are resolved by their own type and id, and unresolved ones are
            // dropped. The remaining names are sorted alphabetically before joining.
            var linkedToNames = log.Item.LinkedTo
                .Select(e => Shared.CommonDB.GetEntityItem(new EntityBase(e.EntityType, e.Id)))
                .Where(e => e != null)
                .Select(e => e.Name)
                .OrderBy(name => name)
                .ToArray();

            row[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2230)] = string.Join(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2250), linkedToNames);

            return true;
        }

        /// <summary>
        /// Sets image, progress and date columns, captions and widths. The status and priority icon
        /// columns use combo items built from the server's ProgressUnit and Priority task
        /// properties, which are read fresh on each call.
        /// </summary>
        public override void CustomizeColumns()
        {
            CustomizeImageColumn(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1992));

            CustomizeImageColumn(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2004));

            CustomizeProgressColumn(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2186), LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2258)));
            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2186)].Width = 50;

            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2076)].Caption = LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2302));
            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2076)].Width = 150;

            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2206)].Caption = LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2344));
            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2206)].Width = 100;

            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2134)].Caption = LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2392));
            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2134)].Width = 50;

            CustomizeDateColumn(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2094), H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2428));

            CustomizeDateColumn(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2116), H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2474));
            // The end-date column is sorted descending, so the latest end dates come first.
            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2116)].SortOrder = SortOrder.Descending;

            var items = ServerProvider.Server.TaskPropertyDB.ReadAll().Where(p => p.PropertyType == TaskPropertyType.ProgressUnit).ToList();
            var progressItems = new List<ImageComboBoxItem>();
            for (int i = 0; i < items.Count; i++)
            {
                // Each item has empty text and uses IconIndex both as value and as image index, so
                // the int stored by GetDataRow selects the matching icon in TaskStatusIcons.
                progressItems.Add(new ImageComboBoxItem("", items[i].IconIndex, items[i].IconIndex));
            }
            CustomizeImageListColumn(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2146),
                ControlIconList.TaskStatusIcons,
                progressItems,
                H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2516)
            );
            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2146)].Width = 20;

            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2170)].Width = 50;


            items = ServerProvider.Server.TaskPropertyDB.ReadAll().Where(p => p.PropertyType == TaskPropertyType.Priority).ToList();
            var priorityItems = new List<ImageComboBoxItem>();
            for (int i = 0; i < items.Count; i++)
            {
                // Built the same way for priorities, matching the priority IconIndex written by
                // GetDataRow against TaskPriorityIcons.
                priorityItems.Add(new ImageComboBoxItem("", items[i].IconIndex, items[i].IconIndex));
            }
            CustomizeImageListColumn(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2028),
                ControlIconList.TaskPriorityIcons,
                priorityItems,
                H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2516)
            );
            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2028)].Width = 20;

            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2056)].Width = 50;

            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2230)].Caption = LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2522));
            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2230)].Width = 100;
        }



        /// <summary>
        /// Applies the localized captions of the text, date and progress columns.
        /// OnEntitiesSelected calls it right after the list is first loaded.
        /// </summary>
        protected override void SetColName()
        {
            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2094)].Caption = LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2428));
            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2116)].Caption = LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2566));
            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2206)].Caption = LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2344));
            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2134)].Caption = LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2392));
            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2230)].Caption = LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2522));
            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2056)].Caption = LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2608));
            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2170)].Caption = LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2652));
            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2076)].Caption = LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2302));
            m_lvwList.Columns[H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2186)].Caption = LanguageService.GetString(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2692));
        }
        #endregion
        #region Dispose Methods
        /// <summary>
        /// Disposes the designer's component container, if one exists, only when called with
        /// disposing true, then lets the base class release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Component Designer generated code
        /// <summary>
        /// Designer layout: font-based auto-scaling and a default size of 605 by 361.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(2750);
            this.Size = new System.Drawing.Size(605, 361);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
