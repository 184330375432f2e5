// Stand-in for the DevExpress controls, which no registry here serves: only the members that this project calls,
// over plain WinForms. Bar items are ToolStrip items; the tree list is an unbound DataGridView whose sorting raises
// CompareNodeValues.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTreeList.Columns;

namespace DevExpress.XtraBars
{
    public enum BarButtonStyle { Default, Check }

    public enum BarItemVisibility { Always, Never }

    public abstract class BarItem
    {
        protected BarItem(ToolStripItem item, string caption, int imageIndex)
        {
            Item = item;
            item.Text = caption;
            item.ImageIndex = imageIndex;
            item.Click += (s, e) => { if (ItemClick != null) ItemClick(this); };
        }

        /// <summary>
        /// Raised with the item alone, whereas the ItemClick event of the DevExpress BarItem passes
        /// a sender and an ItemClickEventArgs.
        /// </summary>
        public event Action<BarItem> ItemClick;
        public ToolStripItem Item { get; private set; }

        public string Caption
        {
            get { return Item.Text; }
            set { Item.Text = value; }
        }

        public int ImageIndex
        {
            get { return Item.ImageIndex; }
            set { Item.ImageIndex = value; }
        }

        public BarItemVisibility Visibility
        {
            get { return Item.Available ? BarItemVisibility.Always : BarItemVisibility.Never; }
            set { Item.Available = value == BarItemVisibility.Always; }
        }
    }

    public class BarButtonItem : BarItem
    {
        public BarButtonItem(string caption, int imageIndex = -1) : base(new ToolStripButton(), caption, imageIndex)
        {
        }

        private ToolStripButton Button
        {
            get { return (ToolStripButton)Item; }
        }

        public BarButtonStyle ButtonStyle
        {
            get { return Button.CheckOnClick ? BarButtonStyle.Check : BarButtonStyle.Default; }
            set { Button.CheckOnClick = value == BarButtonStyle.Check; }
        }

        public bool Down
        {
            get { return Button.Checked; }
            set { Button.Checked = value; }
        }
    }

    public class BarCheckItem : BarItem
    {
        public BarCheckItem(string caption, int imageIndex = -1) : base(new ToolStripMenuItem(), caption, imageIndex)
        {
        }
    }

    public class BarSubItem : BarItem
    {
        public BarSubItem(string caption, int imageIndex = -1) : base(new ToolStripDropDownButton(), caption, imageIndex)
        {
        }

        public void AddItem(BarItem item)
        {
            var button = (ToolStripDropDownButton)Item;
            button.DropDown.ImageList = Item.Owner == null ? null : Item.Owner.ImageList;
            button.DropDownItems.Add(item.Item);
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public class ImageComboBoxItem
    {
        public ImageComboBoxItem(string description, object value, int imageIndex)
        {
            Description = description;
            Value = value;
            ImageIndex = imageIndex;
        }

        public string Description { get; private set; }
        public object Value { get; private set; }
        public int ImageIndex { get; private set; }
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    using DevExpress.XtraTreeList;

    public class OptionsColumn
    {
        private readonly DataGridViewColumn m_column;

        internal OptionsColumn(DataGridViewColumn column)
        {
            m_column = column;
        }

        public bool AllowSort
        {
            get { return m_column.SortMode != DataGridViewColumnSortMode.NotSortable; }
            set { m_column.SortMode = value ? DataGridViewColumnSortMode.Programmatic : DataGridViewColumnSortMode.NotSortable; }
        }
    }

    public class TreeListColumn
    {
        private readonly TreeList m_owner;

        internal TreeListColumn(TreeList owner, DataGridViewColumn column)
        {
            m_owner = owner;
            Column = column;
            OptionsColumn = new OptionsColumn(column);
        }

        internal DataGridViewColumn Column { get; private set; }
        public OptionsColumn OptionsColumn { get; private set; }
        // With ImageItems, a cell shows the image and description of the item whose value it holds.
        public ImageList Images { get; set; }
        public IList<ImageComboBoxItem> ImageItems { get; set; }

        public string FieldName
        {
            get { return Column.Name; }
        }

        public string Caption
        {
            get { return Column.HeaderText; }
            set { Column.HeaderText = value; }
        }

        public int Width
        {
            get { return Column.Width; }
            set { Column.Width = value; }
        }

        public bool Visible
        {
            get { return Column.Visible; }
            set { Column.Visible = value; }
        }

        public string Format
        {
            get { return Column.DefaultCellStyle.Format; }
            set { Column.DefaultCellStyle.Format = value; }
        }

        public SortOrder SortOrder
        {
            get { return m_owner.SortColumn == this ? m_owner.SortDirection : SortOrder.None; }
            set { m_owner.SortBy(this, value); }
        }
    }

    public class TreeListColumnCollection : List<TreeListColumn>
    {
        private readonly TreeList m_owner;

        internal TreeListColumnCollection(TreeList owner)
        {
            m_owner = owner;
        }

        public TreeListColumn this[string fieldName]
        {
            get { return Find(c => c.FieldName == fieldName); }
        }

        public TreeListColumn AddField(string fieldName)
        {
            var column = new TreeListColumn(m_owner, new DataGridViewTextBoxColumn { Name = fieldName, HeaderText = fieldName, SortMode = DataGridViewColumnSortMode.Programmatic });
            ((DataGridView)m_owner).Columns.Add(column.Column);
            Add(column);
            return column;
        }
    }
}

namespace DevExpress.XtraTreeList
{
    public delegate void CompareNodeValuesEventHandler(object sender, CompareNodeValuesEventArgs e);

    public class CompareNodeValuesEventArgs : EventArgs
    {
        public CompareNodeValuesEventArgs(TreeListColumn column, TreeListNode node1, TreeListNode node2, int result)
        {
            Column = column;
            Node1 = node1;
            Node2 = node2;
            Result = result;
        }

        public TreeListColumn Column { get; private set; }
        public TreeListNode Node1 { get; private set; }
        public TreeListNode Node2 { get; private set; }
        public int Result { get; set; }
    }

    public class TreeListNode : DataGridViewRow
    {
    }

    /// <summary>
    /// A flat grid whose rows are never nested, unlike the DevExpress TreeList, whose nodes form a
    /// hierarchy of parents and children.
    /// </summary>
    public class TreeList : DataGridView
    {
        public TreeList()
        {
            Columns = new TreeListColumnCollection(this);
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            ReadOnly = true;
            RowHeadersVisible = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
            BackgroundColor = SystemColors.Window;
        }

        public event CompareNodeValuesEventHandler CompareNodeValues;
        public new TreeListColumnCollection Columns { get; private set; }
        internal TreeListColumn SortColumn { get; private set; }
        internal SortOrder SortDirection { get; private set; }

        public IEnumerable<TreeListNode> Nodes
        {
            get { return Rows.Cast<TreeListNode>(); }
        }

        public IEnumerable<TreeListNode> Selection
        {
            get { return SelectedRows.Cast<TreeListNode>().OrderBy(n => n.Index); }
        }

        /// <summary>
        /// Takes only a tag and always appends at the top level. The DevExpress AppendNode takes
        /// the node data for the cells together with a parent node.
        /// </summary>
        public TreeListNode AppendNode(object tag)
        {
            var node = new TreeListNode { Tag = tag };
            node.CreateCells(this);
            Rows.Add(node);
            return node;
        }

        public void DeleteNode(TreeListNode node)
        {
            Rows.Remove(node);
        }

        internal void SortBy(TreeListColumn column, SortOrder order)
        {
            SortColumn = column;
            SortDirection = order;
            foreach (var c in Columns)
                c.Column.HeaderCell.SortGlyphDirection = c == column ? order : SortOrder.None;
            Resort();
        }

        // Sorts the nodes by the sort column; CompareNodeValues may change each comparison, given for
        // ascending order.
        public void Resort()
        {
            if (SortColumn == null || SortDirection == SortOrder.None || Rows.Count < 2)
                return;
            Sort(Comparer<object>.Create((a, b) => CompareNodes((TreeListNode)a, (TreeListNode)b)));
        }

        private int CompareNodes(TreeListNode node1, TreeListNode node2)
        {
            int index = SortColumn.Column.Index;
            var e = new CompareNodeValuesEventArgs(SortColumn, node1, node2, CompareValues(node1.Cells[index].Value, node2.Cells[index].Value));
            if (CompareNodeValues != null)
                CompareNodeValues(this, e);
            return SortDirection == SortOrder.Descending ? -e.Result : e.Result;
        }

        private static int CompareValues(object a, object b)
        {
            a = a == DBNull.Value ? null : a;
            b = b == DBNull.Value ? null : b;
            if (a == null || b == null)
                return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            var comparable = a as IComparable;
            return comparable != null && a.GetType() == b.GetType() ? comparable.CompareTo(b) : string.CompareOrdinal(a.ToString(), b.ToString());
        }

        protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnColumnHeaderMouseClick(e);
            TreeListColumn column = Columns[e.ColumnIndex];
            if (column.OptionsColumn.AllowSort)
                column.SortOrder = column.SortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
        }

        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            base.OnCellPainting(e);
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;
            TreeListColumn column = Columns[e.ColumnIndex];
            Image image = e.Value as Image;
            ImageComboBoxItem item = column.ImageItems == null ? null : column.ImageItems.FirstOrDefault(i => Equals(i.Value, e.Value));
            if (item != null && item.ImageIndex >= 0 && item.ImageIndex < column.Images.Images.Count)
                image = column.Images.Images[item.ImageIndex];
            if (image == null && item == null)
                return;
            bool selected = e.State.HasFlag(DataGridViewElementStates.Selected);
            using (var brush = new SolidBrush(selected ? e.CellStyle.SelectionBackColor : e.CellStyle.BackColor))
                e.Graphics.FillRectangle(brush, e.CellBounds);
            e.Paint(e.CellBounds, DataGridViewPaintParts.Border);
            if (image != null)
                e.Graphics.DrawImage(image, e.CellBounds.X + 2, e.CellBounds.Y + (e.CellBounds.Height - image.Height) / 2);
            if (item != null)
                TextRenderer.DrawText(e.Graphics, item.Description, e.CellStyle.Font, new Rectangle(e.CellBounds.X + 20, e.CellBounds.Y, e.CellBounds.Width - 20, e.CellBounds.Height),
                    selected ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor, TextFormatFlags.VerticalCenter);
            e.Handled = true;
        }
    }
}
