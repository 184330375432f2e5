/*
 * Checks the task list panel's Load action on the sample data: which tasks appear for an entity
 * and its parent, what each column shows, how a failed load is reported and when a request is
 * skipped. It also checks that selecting a node in the main window's navigation tree loads the
 * panel. Each test starts a fresh program and reads the first grid under the panel.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.ServerCluster.Common;
using Xunit;
using Task = PELDEBEX.ServerCluster.Task.Task;

namespace PELDEBEX.Tests
{
    public class ListPanelTests : Helpers
    {
        [Fact]
        public void LoadShowsTheEntitysTasksWithEveryColumn()
        {
            IModule panel = Start();
            panel.PerformAction<Task, string>(Load, this, Request("Company:acme"));

            // The company's two tasks come back sorted by due date descending, so the later-due
            // one is row 0.
            Assert.Equal(new[] { "Prepare offer", "Call Acme about renewal" }, Subjects(panel));
            DataGridViewRow row = Rows(panel)[1];
            Assert.Equal("Call Acme about renewal", row.Cells["Subject"].Value);
            // Start and due cells hold local times, and comparing them in UTC keeps the test
            // independent of the machine's time zone.
            Assert.Equal(new DateTime(2026, 11, 2, 9, 0, 0), ((DateTime)row.Cells["StartDate"].Value).ToUniversalTime());
            Assert.Equal(new DateTime(2026, 11, 20, 16, 0, 0), ((DateTime)row.Cells["DueDate"].Value).ToUniversalTime());
            Assert.Equal("Ben Holt", row.Cells["AssignedTo"].Value);
            Assert.Equal("Call", row.Cells["Type"].Value);
            Assert.Equal(Id("open"), row.Cells["Status"].Value);
            Assert.Equal(20f, row.Cells["Progress"].Value);
            // Linked entities appear as their names joined by a comma with no space.
            Assert.Equal("Acme Ltd,Carl Dahl", row.Cells["LinkedTo"].Value);
            foreach (string image in new[] { "Task", "Attachment", "Priority" })
                Assert.IsAssignableFrom<Image>(row.Cells[image].Value);
            // The three icon columns come first with empty headers, and hidden columns are left
            // out of the comparison.
            Assert.Equal(new[] { "", "", "", "Subject", "Start", "Due", "Assigned to", "Type", "Status", "Progress", "Linked to" },
                Grid(panel).Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => c.HeaderText));
            // After a load, the due date column shows a descending sort glyph.
            Assert.Equal(SortOrder.Descending, Grid(panel).Columns["DueDate"].HeaderCell.SortGlyphDirection);
        }

        [Fact]
        public void LoadFailureShowsTheMessage()
        {
            IModule panel = Start();
            // The failure message box is modal, so its answer is queued before the load; an entity
            // with a null EntityBase makes the load fail.
            Answer("OK");
            panel.PerformAction<Task, string>(Load, this, new MultiEntityArgs(new[] { new EntityArgs(null, Guid.Empty) }, Entity("Company:acme"), EntityRelationType.None));
            Assert.Equal(new[] { "Loading failed" }, Dialogs);
        }
    
        [Fact]
        public void QueryFollowsTheParentSystemIdAndFillsTheTasks()
        {
            IModule panel = Start();
            // The same contact under two projects gives different task sets, so the query follows
            // the parent's system id, which Request looks up through Entity.
            panel.PerformAction<Task, string>(Load, this, Request("Contact:carl", "Project:web", EntityRelationType.Requestor));
            Assert.Equal(new[] { "Follow up with Carl" }, Subjects(panel));
            panel.PerformAction<Task, string>(Load, this, Request("Contact:carl", "Project:erp", EntityRelationType.Requestor));
            Assert.Equal(new[] { "Follow up with Carl", "Call Acme about renewal" }, Subjects(panel));
            Task task = Item(Rows(panel)[1]);
            // Loaded tasks carry their assignee ids and their linked entities, company before
            // contact.
            Assert.Equal(new[] { Id("ben") }, task.AssignedTo);
            Assert.Equal(new[] { Entity("Company:acme").Entity, Entity("Contact:carl").Entity }, task.LinkedTo);
            panel.PerformAction<Task, string>(Load, this, Request("Contact:desk", "Project:web", EntityRelationType.Requestor));
            Assert.Equal(new[] { "Help desk requests" }, Subjects(panel));
        }

        [Fact]
        public void RepeatedRequestKeepsTheRowsAndEmptyRequestIsStoredWithoutLoad()
        {
            IModule panel = Start();
            panel.PerformAction<Task, string>(Load, this, Request("Company:acme"));
            // The relation is deleted after the first load, and repeating the identical request
            // does not reload, so two rows remain.
            ServerProvider.Server.ItemRelationDB.Delete(EntityType.Company, Id("acme"), ItemType.Task, Id("t2"));
            panel.PerformAction<Task, string>(Load, this, Request("Company:acme"));
            Assert.Equal(2, Rows(panel).Count);
            // A request without entities is stored but triggers no load.
            panel.PerformAction<Task, string>(Load, this, new MultiEntityArgs(new EntityArgs[0], Entity("Company:acme"), EntityRelationType.None));
            Assert.Equal(2, Rows(panel).Count);
            // Since the stored request now differs, the company request loads again and the
            // unlinked task is gone.
            panel.PerformAction<Task, string>(Load, this, Request("Company:acme"));
            Assert.Equal(new[] { "Call Acme about renewal" }, Subjects(panel));
        }

        [Fact]
        public void UnsetDatesStayBlank()
        {
            IModule panel = Start();
            panel.PerformAction<Task, string>(Load, this, Request("Company:nord"));
            // A task without start or due date shows DBNull in both cells, leaving them blank.
            Assert.Equal(DBNull.Value, Rows(panel)[0].Cells["StartDate"].Value);
            Assert.Equal(DBNull.Value, Rows(panel)[0].Cells["DueDate"].Value);
        }

        [Fact]
        public void StartShowsTheSelectedNodesTasks()
        {
            IModule panel = Start();
            // The first tree view in the main window is the navigation; selecting the first child
            // of the "Web shop" node loads the panel without Load being called directly.
            TreeView navigation = All(Main).OfType<TreeView>().First();
            navigation.SelectedNode = navigation.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "Web shop").Nodes[0];
            Assert.Equal(new[] { "Help desk requests" }, Subjects(panel));
        }
    }
}
