/*
 * Shared base for the UI tests. Start runs the program's own startup on the sample data, and the
 * other helpers build navigation requests, walk the control tree to reach the grid, its rows and
 * the toolbar items, select rows by subject, send keys and answer modal dialogs. Controls are
 * found by type and text alone, always taking the first grid and the first tool strip under a
 * panel. Test parallelization is turned off for the assembly, because the tests share the server,
 * the filter instance, the module registry and the clipboard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELDEBEX.Client;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;
using Task = PELDEBEX.ServerCluster.Task.Task;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PELDEBEX.Tests
{
    public abstract class Helpers
    {
        /// <summary>
        /// Action key of the list panel's load, which the tests pass to PerformAction.
        /// </summary>
        protected const string Load = "Task.ListPanel.SupportedKeys.Load";
        /// <summary>
        /// Captions of the dialogs answered through Answer, in the order they opened.
        /// </summary>
        protected readonly List<string> Dialogs = new List<string>();
        protected Form Main;

        // The start's own setup on the sample data, with a fresh config and filter; returns the program's panel.
        protected IModule Start()
        {
            // Each start gets its own empty temporary config file, so levels saved by one test do
            // not reach the next.
            ItemList.ConfigFile = Path.GetTempFileName();
            // TaskFilter is a shared instance, so its status and parent are reset before the
            // program starts.
            TaskFilter.InstanceOf().StatusId = Guid.Empty;
            TaskFilter.InstanceOf().Parent = null;
            // The sample data path is resolved four directories above the test binaries.
            Main = Program.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/sample-data.xml"));
            Main.Show();
            // The primary module registered under Task.Module.ListPanel is the panel that the
            // tests drive.
            return ModuleInfoCollection.InstanceOf()["Task.Module.ListPanel"].PrimaryModule;
        }

        protected static Guid Id(string key)
        {
            return PELDEBEXServer.ToId(key);
        }

        // "Type:key" as the navigation gives it, with the entity's system id.
        protected static EntityArgs Entity(string typeAndKey)
        {
            string[] parts = typeAndKey.Split(':');
            // For "Contact:carl" the type name parses to EntityType.Contact and the key maps to
            // its id; an entity the server doesn't know gets Guid.Empty as its system id.
            var entity = new EntityBase((EntityType)Enum.Parse(typeof(EntityType), parts[0]), Id(parts[1]));
            EntityItem item = ServerProvider.Server.EntityDB.Read(entity);
            return new EntityArgs(entity, item == null ? Guid.Empty : item.SystemId);
        }

        protected static MultiEntityArgs Request(string entity, string parent = null, EntityRelationType relation = EntityRelationType.None)
        {
            // Without a parent name, the request's parent is the root entity with empty ids.
            EntityArgs parentArgs = parent == null ? new EntityArgs(new EntityBase(EntityType.Root, Guid.Empty), Guid.Empty) : Entity(parent);
            return new MultiEntityArgs(new[] { Entity(entity) }, parentArgs, relation);
        }

        protected static IEnumerable<Control> All(Control control)
        {
            // Walks depth first, each control before its children, and leaves out the starting
            // control itself.
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        protected static DataGridView Grid(object panel)
        {
            return All((Control)panel).OfType<DataGridView>().First();
        }

        protected static List<DataGridViewRow> Rows(object panel)
        {
            return Grid(panel).Rows.Cast<DataGridViewRow>().ToList();
        }

        protected static Task Item(DataGridViewRow row)
        {
            // Each row's Tag carries the event args with its task, so a row without them makes the
            // cast throw.
            return ((NewEventArgs<Task>)row.Tag).Item;
        }

        protected static List<string> Subjects(object panel)
        {
            return Rows(panel).Select(r => Item(r).Subject).ToList();
        }

        protected static void Select(object panel, params string[] subjects)
        {
            // Rows are marked in grid order, and with no subjects nothing stays selected.
            Grid(panel).ClearSelection();
            foreach (DataGridViewRow row in Rows(panel))
                row.Selected = subjects.Contains(Item(row).Subject);
        }

        protected static ToolStripItem BarItem(object panel, string caption)
        {
            var items = All((Control)panel).OfType<ToolStrip>().First().Items.Cast<ToolStripItem>();
            // Top-level items are searched first, then one level of drop-down items; a caption
            // that isn't found makes First throw.
            return items.Concat(items.OfType<ToolStripDropDownItem>().SelectMany(d => d.DropDownItems.Cast<ToolStripItem>())).First(i => i.Text == caption);
        }

        protected static void Press(object panel, Keys keys)
        {
            // OnKeyDown is protected, so it is called on the grid through reflection, running the
            // grid's key handling without focus or a real key press.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Grid(panel), new object[] { new KeyEventArgs(keys) });
        }

        // Answers the next modal dialog, a message box too, with the button of this text, after act; its
        // caption goes to Dialogs.
        protected void Answer(string button, Action<Form> act = null)
        {
            // A WinForms timer ticks on the UI thread even while a modal dialog's loop runs, which
            // is why Answer must come before the action that opens the dialog.
            var timer = new Timer { Interval = 20 };
            timer.Tick += (s, e) =>
            {
                // A tick that finds no open modal form does nothing; the first tick that finds one
                // disposes the timer, so each call answers one dialog.
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (form == null)
                    return;
                timer.Dispose();
                Dialogs.Add(form.Text);
                if (act != null)
                    act(form);
                // Buttons are matched by their text with mnemonic ampersands removed, so "&Yes"
                // matches "Yes".
                All(form).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
            };
            timer.Start();
        }
    }
}
