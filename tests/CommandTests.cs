/*
 * Drives the task list panel's toolbar commands end to end on the sample data. Each test loads an
 * entity's tasks through the Load action, selects rows by subject and clicks a button or sends a
 * key, then checks both the grid and the server's stores. A dialog that a command opens is
 * answered through Answer, which is queued before the click because the modal dialog holds the
 * click until it closes. Loaded and Click wrap the load-and-select and click-and-pump steps that
 * most tests share.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Task.Components;
using PELDEBEX.ServerCluster.Common;
using Xunit;
using Task = PELDEBEX.ServerCluster.Task.Task;

namespace PELDEBEX.Tests
{
    public class CommandTests : Helpers
    {
        /// <summary>
        /// Starts a fresh program, loads the tasks of the given "Type:key" entity with the root as
        /// parent, then selects the rows whose subjects are listed; with no subjects nothing is
        /// selected.
        /// </summary>
        private IModule Loaded(string entity, params string[] selected)
        {
            IModule panel = Start();
            panel.PerformAction<Task, string>(Load, this, Request(entity));
            Select(panel, selected);
            return panel;
        }

        private static void Click(object panel, string caption)
        {
            BarItem(panel, caption).PerformClick();
            // Pumps pending window messages, so that work the click leaves queued has run before
            // the caller asserts.
            Application.DoEvents();
        }

        [Fact]
        public void FilterNarrowsTheListAndPressesTheButton()
        {
            IModule panel = Loaded("Company:acme");
            // The company's filter dialog is expected to hold a single combo box, whose status is
            // set before OK is pressed.
            Answer("OK", f => Assert.Single(All(f).OfType<ComboBox>()).SelectedItem = "In progress");
            Click(panel, "Filter");
            Assert.Equal(new[] { "Prepare offer" }, Subjects(panel));
            // The Filter button stays checked while a filter is active.
            Assert.True(((ToolStripButton)BarItem(panel, "Filter")).Checked);
            panel.PerformAction<Task, string>(Load, this, Request("Contact:carl"));
            // For a contact, the first combo box is reset to its first entry and the last one is
            // set to "Web shop", which leaves a single task.
            Answer("OK", f =>
            {
                All(f).OfType<ComboBox>().First().SelectedIndex = 0;
                All(f).OfType<ComboBox>().Last().SelectedItem = "Web shop";
            });
            Click(panel, "Filter");
            Assert.Equal(new[] { "Follow up with Carl" }, Subjects(panel));
            // A request with no entities and only a parent; no Answer is queued before the Filter
            // click that follows.
            panel.PerformAction<Task, string>(Load, this, new MultiEntityArgs(new EntityArgs[0], Entity("Contact:carl"), EntityRelationType.None));
            Click(panel, "Filter");
        }

        [Fact]
        public void DeleteAsksAndDeletesOwnTasksOnly()
        {
            IModule panel = Loaded("Project:web", "Fix checkout bug");
            // Fix checkout bug is t4, as the ItemCreated test shows; its Delete dialog is closed
            // with OK and the task survives, as the last assertion confirms.
            Answer("OK");
            Click(panel, "Delete");
            Select(panel, "Follow up with Carl");
            Answer("No");
            Click(panel, "Delete");
            Answer("Cancel");
            Click(panel, "Delete");
            // Neither No nor Cancel deletes anything, so all four rows remain.
            Assert.Equal(4, Rows(panel).Count);
            Answer("Yes");
            Click(panel, "Delete");
            // Each of the four Delete clicks opened a dialog captioned "Delete tasks", the first
            // one closed with OK included.
            Assert.Equal(new[] { "Delete tasks", "Delete tasks", "Delete tasks", "Delete tasks" }, Dialogs);
            Assert.DoesNotContain("Follow up with Carl", Subjects(panel));
            // Yes removes t5 from the server store, while t4, selected only in the first attempt,
            // can still be read.
            Assert.Null(ServerProvider.Server.TaskDB.Read(Id("t5")));
            Assert.NotNull(ServerProvider.Server.TaskDB.Read(Id("t4")));
        }

        [Fact]
        public void AssignReplacesTheAssigneesOfOwnTasks()
        {
            IModule panel = Loaded("Project:web", "Fix checkout bug");
            Answer("OK");
            Click(panel, "Assign");
            // Only the first dialog's caption is recorded here, because the next Answer is not yet
            // queued.
            Assert.Equal(new[] { "Assign tasks" }, Dialogs);
            Select(panel, "Follow up with Carl");
            // The assignee dialog starts with no user checked for t5; checking the entry at index
            // 2 makes that user t5's only assignee.
            Answer("OK", f =>
            {
                var users = All(f).OfType<CheckedListBox>().First();
                Assert.Empty(users.CheckedItems);
                users.SetItemChecked(2, true);
            });
            Click(panel, "Assign");
            Assert.Equal(new[] { Id("cleo") }, ServerProvider.Server.TaskDB.GetTaskAssignees(Id("t5")));
            // The row's AssignedTo cell shows the new assignee's display name rather than the id.
            Assert.Equal("Cleo Lund", Rows(panel).First(r => Item(r).Subject == "Follow up with Carl").Cells["AssignedTo"].Value);
        }

        [Fact]
        public void MarkCompleteRecordsHistoryThatTheViewerShows()
        {
            IModule panel = Loaded("Company:acme", "Call Acme about renewal");
            Click(panel, "Mark complete");
            Task task = ServerProvider.Server.TaskDB.Read(Id("t1"));
            // Row 1 is t1 because rows are sorted by due date descending, so both the server copy
            // and the row show the done status.
            Assert.Equal(100f, task.PercentComplete);
            Assert.Equal(Id("done"), task.StatusId);
            Assert.Equal(Id("done"), Rows(panel)[1].Cells["Status"].Value);
            // After its first column, the history list's first entry shows the user, the progress
            // and the status name of the completion just recorded.
            Answer("OK", f => Assert.Equal(new[] { "Anna Berg", "100%", "Done" }, All(f).OfType<ListView>().First().Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Select(s => s.Text)));
            Click(panel, "History");
            Assert.Equal(new[] { "History - Call Acme about renewal" }, Dialogs);

            // Clearing the completed flag on the first completed task property leaves no completed
            // status, so marking t2 complete then leaves its status at busy.
            ServerProvider.Server.TaskPropertyDB.ReadAll().First(p => p.IsCompleted).IsCompleted = false;
            Select(panel, "Prepare offer");
            Click(panel, "Mark complete");
            Assert.Equal(Id("busy"), ServerProvider.Server.TaskDB.Read(Id("t2")).StatusId);
        }

        [Fact]
        public void CopyPutsTheSelectionOnTheClipboard()
        {
            IModule panel = Loaded("Company:acme", "Call Acme about renewal", "Prepare offer");
            // Ctrl+C goes to the grid's key handling; the copied items follow the grid's row
            // order, not the order in which the subjects were passed to Loaded.
            Press(panel, Keys.Control | Keys.C);
            var copied = (TaskDragItem)Clipboard.GetDataObject().GetData(typeof(TaskDragItem));
            Assert.Equal(new[] { "Prepare offer", "Call Acme about renewal" }, copied.Items.Select(i => i.Item.Subject));
        }

        [Fact]
        public void PriorityColumnSortsByIconIndex()
        {
            IModule panel = Loaded("Project:web");
            ((TreeList)Grid(panel)).Columns["Priority"].SortOrder = SortOrder.Ascending;
            Assert.Equal(new[] { 0, 0, 1, 2 }, Rows(panel).Select(r => Item(r).Priority.IconIndex));
        }

        [Fact]
        public void CreatedAndUpdatedItemsGetLocalDatesAndRows()
        {
            IModule panel = Loaded("Company:acme");
            Task created = ServerProvider.Server.TaskDB.Read(Id("t4"));
            // ItemCreated and ItemUpdated are raised on the list panel module directly; t4 gets a
            // row of its own and t1's row takes the new subject.
            Actions.PerformAction<Task, StandardKeys>("Task.Module.ListPanel", StandardKeys.ItemCreated, this, new NewEventArgs<Task>(created, created.OwnerId, false));
            Task updated = ServerProvider.Server.TaskDB.Read(Id("t1"));
            updated.Subject = "Renamed";
            Actions.PerformAction<Task, StandardKeys>("Task.Module.ListPanel", StandardKeys.ItemUpdated, this, new NewEventArgs<Task>(updated, updated.OwnerId, false));
            Assert.Equal(new[] { "Fix checkout bug", "Prepare offer", "Renamed" }, Subjects(panel));
            // These read the same task objects that were passed in, whose dates are in local time
            // after the actions.
            Assert.Equal(DateTimeKind.Local, created.StartDate.Kind);
            Assert.Equal(DateTimeKind.Local, updated.EndDate.Kind);
        }
    }
}
