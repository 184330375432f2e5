/*
 * Lists a panel's items in a tree list under a tool bar and keeps that list current. InitControls
 * must run first. The list's LoadData must then run with this panel, before any rows are set: it
 * builds the columns from GetDataTable and lets CustomizeColumns style them. RefreshData runs the
 * load worker, and SetArgs rebuilds every row, with each row's cells coming from GetDataRow.
 * Actions registered by key, such as ItemCreated and ItemUpdated, add or refill single rows
 * through UpdateArgsRange, matched by the item's UID. Delete and Ctrl+C on the list go to
 * OnRemove, Remove and Copy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Framework.Tasks;
using PELDEBEX.Client.Icon;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.BasePanels
{
    // A module that lists items: a bar of commands above a tree list that the panel's load worker fills.
    public abstract class BaseListPanel<T> : UserControl, IModule where T : EntityBase
    {
        /// <summary>
        /// Holds the handlers reached through PerformAction. Keys are strings, so enum keys are
        /// stored by their names.
        /// </summary>
        private readonly ActionTable m_actions = new ActionTable();
        /// <summary>
        /// Handed to the tree list, which stamps it on every row's args as the index of that row's
        /// icon in ControlIconList.ImageList.
        /// </summary>
        private readonly int m_imageIndex;
        private ToolStrip m_bar;
        protected readonly string m_viewModule;
        protected MultiEntityArgs m_lastRequest;
        protected DataTreeList<T> m_lvwList;

        protected BaseListPanel(object itemAccess, int imageIndex, string viewModule, string logModule, string listModule)
        {
            m_imageIndex = imageIndex;
            m_viewModule = viewModule;
        }

        protected abstract ItemType ItemType { get; }
        protected abstract string ItemName { get; }
        protected abstract string ItemNamePlural { get; }

        protected PELDEBEXServer Server
        {
            get { return ServerProvider.Server; }
        }

        /// <summary>
        /// The args of the selected rows, read from each node's Tag. It is a new list, so it does
        /// not change when rows change afterwards.
        /// </summary>
        protected IEnumerable<NewEventArgs<T>> Selection
        {
            get { return m_lvwList.SelectionArgs; }
        }

        protected abstract LoadWorker<T> GetLoadWorker();
        public abstract DataTable GetDataTable();
        public abstract bool GetDataRow(NewEventArgs<T> log, DataRow row);
        public abstract void CustomizeColumns();
        protected abstract void SetColName();
        protected abstract void Copy();

        // The worker's own query runs when the panel gives no parameters.
        protected virtual QueryParam GetLoadParam()
        {
            return null;
        }

        /// <summary>
        /// Called after each successful load, once all rows are in place; it is not called when the
        /// worker fails.
        /// </summary>
        protected virtual void OnLoadCompleted()
        {
        }

        // Returns whether the selected rows may leave the list; a panel that does not say removes nothing.
        protected virtual bool OnRemove()
        {
            return false;
        }

        /// <summary>
        /// Chooses the columns whose cells show the row's image in place of the data row's value;
        /// by default none do.
        /// </summary>
        protected virtual bool DrawIcon(TreeListColumn treeListColumn)
        {
            return false;
        }

        public virtual bool IsFilteringAllowed()
        {
            return true;
        }

        /// <summary>
        /// Must run before AddBarItem, RefreshData or any other member that touches the list or the
        /// bar, because all of them read these fields.
        /// </summary>
        protected void InitControls()
        {
            m_lvwList = new DataTreeList<T>(DrawIcon, m_imageIndex) { Dock = DockStyle.Fill };
            m_lvwList.KeyDown += OnListKeyDown;
            m_bar = new ToolStrip { ImageList = ControlIconList.ImageList };
            // The bar is added after the list so that docking lays the bar out first, at the top,
            // and the filling list takes only the space left below it.
            Controls.Add(m_lvwList);
            Controls.Add(m_bar);
        }

        public virtual void RegisterHandlers()
        {
            // Registered under the enum names, such as "ItemCreated", so PerformAction with
            // StandardKeys.ItemCreated reaches OnItemCreated, because its ToString gives the same
            // text.
            AddSupportedAction(StandardKeys.ItemCreated.ToString(), OnItemCreated);
            AddSupportedAction(StandardKeys.ItemUpdated.ToString(), OnItemUpdated);
        }

        protected void AddSupportedAction(string key, ActionHandler handler, bool ifAsync = false)
        {
            m_actions.Add(key, handler, ifAsync);
        }

        /// <summary>
        /// TItem plays no part; the key's text selects the handlers. The result is that of the last
        /// handler run synchronously, or null when no handler is registered for the key.
        /// </summary>
        public System.EventArgs PerformAction<TItem, TKey>(TKey key, object sender, System.EventArgs args)
        {
            return m_actions.Perform(key.ToString(), sender, args);
        }

        // Adds an item to the bar, or to the given sub menu; a click calls onClick, if any, with the item and its right.
        protected TItem AddBarItem<TItem>(TItem item, AccessRight right, Action<BarItem, AccessRight> onClick, BarSubItem menu = null) where TItem : BarItem
        {
            if (menu == null)
                m_bar.Items.Add(item.Item);
            else
                menu.AddItem(item);
            if (onClick != null)
                item.ItemClick += i => onClick(i, right);
            return item;
        }

        public void RefreshData()
        {
            // A failed load returns early with ifSuccessful false, the worker's default result,
            // and keeps the old rows. A successful load replaces every row through SetArgs.
            GetLoadWorker().Run(GetLoadParam(), (sender, ifSuccessful, data) =>
            {
                if (!ifSuccessful)
                    return;
                m_lvwList.SetArgs(data);
                OnLoadCompleted();
            });
        }

        protected void Remove()
        {
            // Walks a copy of the selection, since each deletion can change the selection while it
            // is being walked.
            foreach (TreeListNode node in m_lvwList.Selection.ToList())
                m_lvwList.DeleteNode(node);
        }

        protected virtual System.EventArgs OnItemCreated(string key, object sender, System.EventArgs e)
        {
            // e must be a NewEventArgs<T>, or the cast throws. With ifAdd true, a new item gets a
            // row and an item already shown by UID is refilled; nothing is selected.
            m_lvwList.UpdateArgsRange(new[] { (NewEventArgs<T>)e }, true, false);
            return null;
        }

        protected virtual System.EventArgs OnItemUpdated(string key, object sender, System.EventArgs e)
        {
            // With ifAdd false, only a row already shown is refilled, so an update for an item not
            // in the list is dropped.
            m_lvwList.UpdateArgsRange(new[] { (NewEventArgs<T>)e }, false, false);
            return null;
        }

        private void OnListKeyDown(object sender, KeyEventArgs e)
        {
            // KeyCode ignores modifiers, so Delete with Shift still counts, while KeyData must be
            // exactly Ctrl+C. OnRemove is asked only on Delete, and only a true answer removes the
            // selection.
            if (e.KeyCode == Keys.Delete && OnRemove())
                Remove();
            else if (e.KeyData == (Keys.Control | Keys.C))
                Copy();
        }

        protected void CustomizeImageColumn(string fieldName)
        {
            m_lvwList.Columns[fieldName].Caption = string.Empty;
            // Wide enough for the 16-pixel images of ControlIconList.
            m_lvwList.Columns[fieldName].Width = 24;
        }

        protected void CustomizeProgressColumn(string fieldName, string caption)
        {
            m_lvwList.Columns[fieldName].Caption = caption;
            // Read as a .NET numeric format, the quoted percent sign is a literal and does not
            // scale the value: 42.6 shows as "43%".
            m_lvwList.Columns[fieldName].Format = "0'%'";
        }

        protected void CustomizeDateColumn(string fieldName, string captionKey)
        {
            m_lvwList.Columns[fieldName].Caption = LanguageService.GetString(captionKey);
            // "d" is the current culture's short date, so the time part is not shown. An unknown
            // caption key shows the key itself.
            m_lvwList.Columns[fieldName].Format = "d";
        }

        protected void CustomizeImageListColumn(string fieldName, ImageList images, List<ImageComboBoxItem> items, string caption)
        {
            m_lvwList.Columns[fieldName].Caption = caption;
            m_lvwList.Columns[fieldName].Images = images;
            m_lvwList.Columns[fieldName].ImageItems = items;
        }
    }
}

namespace PELDEBEX.Library.BaseTreeList
{
    using PELDEBEX.Library.BasePanels;

    // The panels' tree list: each row holds one of the panel's NewEventArgs, its cells filled by the panel's GetDataRow.
    public class DataTreeList<T> : TreeList where T : EntityBase
    {
        /// <summary>
        /// Asked for each column on every row fill; true puts the row's image in that cell.
        /// </summary>
        private readonly Func<TreeListColumn, bool> m_drawIcon;
        private readonly int m_imageIndex;
        /// <summary>
        /// m_owner and m_table are both set by LoadData and read by UpdateArgsRange, so rows can be
        /// set only after LoadData.
        /// </summary>
        private BaseListPanel<T> m_owner;
        private DataTable m_table;

        public DataTreeList(Func<TreeListColumn, bool> drawIcon, int imageIndex)
        {
            m_drawIcon = drawIcon;
            m_imageIndex = imageIndex;
        }

        public List<NewEventArgs<T>> SelectionArgs
        {
            get { return Selection.Select(FindArgs).ToList(); }
        }

        // A column for each column of the panel's table; the key, parent and image index columns that come
        // first stay hidden. The panel then customizes them.
        public void LoadData(BaseListPanel<T> owner)
        {
            m_owner = owner;
            // The table serves as a row template: its columns name the tree list's fields, and
            // UpdateArgsRange takes a fresh row from it for each item.
            m_table = owner.GetDataTable();
            foreach (DataColumn column in m_table.Columns)
                Columns.AddField(column.ColumnName).Visible = column.Ordinal > 2;
            owner.CustomizeColumns();
        }

        public NewEventArgs<T> FindArgs(TreeListNode node)
        {
            // Every node made by UpdateArgsRange carries its args in Tag, so the cast holds for
            // those nodes.
            return (NewEventArgs<T>)node.Tag;
        }

        public void SetArgs(IEnumerable<NewEventArgs<T>> range)
        {
            // The rows are cleared first, so ifAdd true adds every arg. Args sharing a UID end in
            // one row, filled by the last of them.
            Rows.Clear();
            UpdateArgsRange(range, true, false);
        }

        // Refills the rows of the given args, one row per UID; ifAdd adds those not shown yet, ifSelect
        // selects them. The icon column shows the row's image.
        public void UpdateArgsRange(IEnumerable<NewEventArgs<T>> range, bool ifAdd, bool ifSelect)
        {
            foreach (NewEventArgs<T> args in range.ToList())
            {
                // A linear search of the top-level nodes by UID, so m args against n rows cost up
                // to m·n comparisons.
                TreeListNode node = Nodes.FirstOrDefault(n => FindArgs(n).UID == args.UID);
                DataRow row = m_table.NewRow();
                // Overwrites any image index the args carried, before GetDataRow sees them.
                args.ImageIndex = m_imageIndex;
                // Skips an unknown UID when adding is off, and any arg that GetDataRow rejects. A
                // rejected arg that already has a row keeps that row's old values and old Tag.
                if ((node == null && !ifAdd) || !m_owner.GetDataRow(args, row))
                    continue;
                node = node ?? AppendNode(args);
                node.Tag = args;
                // Values follow the order of Columns, which LoadData built in the table's column
                // order. A column for which DrawIcon is true gets ImageList.Images[ImageIndex];
                // every other column gets the row's field of the same name.
                node.SetValues(Columns.Select(c => m_drawIcon(c) ? ControlIconList.ImageList.Images[args.ImageIndex] : row[c.FieldName]).ToArray());
                if (ifSelect)
                    node.Selected = true;
            }
            // Sorts once, after all the rows have changed.
            Resort();
        }
    }
}
