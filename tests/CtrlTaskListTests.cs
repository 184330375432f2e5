/*
 * Exercises CtrlTaskList on its own, hosted in a plain shown form over the sample data, by
 * invoking the action it registers and then reading its grid and toolbar. The tests cover how the
 * saved entity level and the shared task filter shape a load, how a level change is written to the
 * config file, when task changes refresh the list, how removing unlinks tasks and how Mark
 * complete replaces a row's task. Start is still called first, so that the sample data, config
 * file and filter are reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Task.Components;
using PELDEBEX.Client.Task.ListPanel;
using PELDEBEX.ServerCluster.Common;
using Xunit;
using Task = PELDEBEX.ServerCluster.Task.Task;

namespace PELDEBEX.Tests
{
    public class CtrlTaskListTests : Helpers
    {
        /// <summary>
        /// The host form is shown so that the control and its children are created before the tests
        /// act on them.
        /// </summary>
        private CtrlTaskList Created()
        {
            Start();
            var list = new CtrlTaskList();
            var host = new Form();
            host.Controls.Add(list);
            host.Show();
            return list;
        }

        // The action that CtrlTaskList registered under its hidden key.
        private static void Show(CtrlTaskList list, MultiEntityArgs request)
        {
            list.PerformAction<Task, string>(H1EXj9d6EbsXnUvrBi.xWoDWkWJxXy1LUK3K9.wDKvRXmjv(1230), null, request);
        }

        [Fact]
        public void LoadRestoresTheLevelAndShowsItsMenuForCompaniesOnly()
        {
            CtrlTaskList list = Created();
            // With companies set to project level and the shared filter on the open status, the
            // company load lists three tasks rather than the company's own two.
            ItemList.Task.SetEntityLevel(EntityType.Company, EntityLevel.Project);
            TaskFilter.InstanceOf().StatusId = Id("open");
            Show(list, Request("Company:acme"));
            Assert.Equal(new[] { "Follow up with Carl", "Review shop design", "Call Acme about renewal" }, Subjects(list));
            // The level menu is offered for a company, and Filter is checked because the filter
            // has a status set.
            Assert.True(BarItem(list, "Project level").Available);
            Assert.True(((ToolStripButton)BarItem(list, "Filter")).Checked);
            TaskFilter.InstanceOf().StatusId = Guid.Empty;
            // For a contact under a project the level item is hidden, and the cleared filter
            // leaves Filter unchecked.
            Show(list, Request("Contact:carl", "Project:web", EntityRelationType.LinkedTo));
            Assert.Equal(new[] { "Follow up with Carl" }, Subjects(list));
            Assert.False(BarItem(list, "Company level").Available);
            Assert.False(((ToolStripButton)BarItem(list, "Filter")).Checked);
            // The same contact under the other project yields two rows, so the parent takes part
            // in the query.
            Show(list, Request("Contact:carl", "Project:erp", EntityRelationType.LinkedTo));
            Assert.Equal(2, Rows(list).Count);
            // A null parent is accepted, and this contact's list then holds one task.
            Show(list, new MultiEntityArgs(new[] { Entity("Contact:dora") }, null, EntityRelationType.None));
            Assert.Equal(new[] { "Review shop design" }, Subjects(list));
            Show(list, new MultiEntityArgs(new[] { Entity("Contact:carl") }, null, EntityRelationType.None));
            // Loading the contact with a null parent and then with the root parent still ends with
            // two rows.
            Show(list, Request("Contact:carl"));
            Assert.Equal(2, Rows(list).Count);
            // A request without entities leaves the previous two rows in place.
            Show(list, new MultiEntityArgs(new EntityArgs[0], Entity("Company:acme"), EntityRelationType.None));
            Assert.Equal(2, Rows(list).Count);
            BarItem(list, "New task").PerformClick();
        }

        [Fact]
        public void LevelClickSavesTheLevelAndReloads()
        {
            CtrlTaskList list = Created();
            Show(list, Request("Company:acme"));
            Assert.Equal(2, Rows(list).Count);
            // Choosing Project level reloads at once, so the company's two rows grow to six and
            // the toolbar's second item shows the chosen level.
            BarItem(list, "Project level").PerformClick();
            Assert.Equal(6, Rows(list).Count);
            Assert.Equal("Project level", All(list).OfType<ToolStrip>().First().Items[1].Text);
            // Reading the config file again returns the project level for companies, so the click
            // saved the choice to the temporary file that Start set.
            ItemList.ReadConfig();
            Assert.Equal(EntityLevel.Project, ItemList.Task.GetEntityLevel(EntityType.Company));
        }

        [Fact]
        public void TaskChangedRefreshesOnlyWhenTheTaskConcernsTheList()
        {
            CtrlTaskList list = Created();
            var tasks = ServerProvider.Server.TaskDB;
            Show(list, Request("Contact:carl"));
            // Unlinking t5 changes nothing visible by itself, and an assignee change on t4, which
            // is not in this list, triggers no refresh, so two rows remain.
            ServerProvider.Server.ItemRelationDB.Delete(EntityType.Contact, Id("carl"), ItemType.Task, Id("t5"));
            tasks.UpdateTaskAssigneees(Id("t4"), new Guid[0]);
            Assert.Equal(2, Rows(list).Count);
            // An assignee change on t1, which is listed, reloads the list, and the unlinked t5
            // drops out.
            tasks.UpdateTaskAssigneees(Id("t1"), new Guid[0]);
            Assert.Equal(new[] { "Call Acme about renewal" }, Subjects(list));

            // With the email list's company direction set to Inbox, the company load shows three
            // rows.
            ItemList.Email.CompanyItemDirection = ItemDirection.Inbox;
            Show(list, Request("Company:acme"));
            Assert.Equal(3, Rows(list).Count);
            // Unlinking t2 and then changing t3, which the list shows, reloads the list without
            // t2.
            ServerProvider.Server.ItemRelationDB.Delete(EntityType.Company, Id("acme"), ItemType.Task, Id("t2"));
            tasks.UpdateTaskAssigneees(Id("t3"), new Guid[0]);
            Assert.Equal(new[] { "Review shop design", "Call Acme about renewal" }, Subjects(list));
        }

        [Fact]
        public void RemoveUnlinksAndMarksUnlinkedTasksRemoved()
        {
            CtrlTaskList list = Created();
            Show(list, Request("Project:web"));
            Select(list, "Fix checkout bug");
            Answer("OK");
            // Fix checkout bug gets a dialog answered with OK and stays in the list.
            Press(list, Keys.Delete);
            Assert.Equal(4, Rows(list).Count);
            Select(list, "Review shop design");
            Answer("Yes");
            // Yes unlinks t3 from the project; another link remains, so the task is kept and not
            // marked removed.
            Press(list, Keys.Delete);
            Assert.Equal(3, Rows(list).Count);
            Assert.Equal(new[] { Id("dora") }, ServerProvider.Server.ItemRelationDB.ListAll(ItemType.Task, Id("t3")).Select(r => r.LeftId));
            Assert.False(ServerProvider.Server.TaskDB.Read(Id("t3")).IsRemoved);
            Show(list, Request("Company:acme"));
            Select(list, "Prepare offer");
            Answer("Yes");
            Press(list, Keys.Delete);
            // t2 is unlinked from the company with Yes, and the server then marks it removed.
            Assert.True(ServerProvider.Server.TaskDB.Read(Id("t2")).IsRemoved);
            // The dialog closed with OK and the two confirmations answered with Yes have different
            // captions; both confirmations share one.
            Assert.Equal(new[] { "#1418", "#1594", "#1594" }, Dialogs);
        }

        [Fact]
        public void MarkCompletedShowsTheServersTaskAndOpenEndsAtTheHiddenKey()
        {
            CtrlTaskList list = Created();
            Show(list, Request("Company:acme"));
            Select(list, "Call Acme about renewal");
            Task before = Item(Rows(list)[1]);
            BarItem(list, "Mark complete").PerformClick();
            Task after = Item(Rows(list)[1]);
            // The row's task is replaced by a new object carrying the server's values, not updated
            // in place.
            Assert.NotSame(before, after);
            Assert.Equal(100f, after.PercentComplete);
            Assert.Equal(Id("finished"), after.StatusId);
            // The column named #2170 shows the status name instead of its id.
            Assert.Equal("Finished", Rows(list)[1].Cells["#2170"].Value);
            // Clicking Open throws KeyNotFoundException, and the test expects it.
            Assert.Throws<KeyNotFoundException>(() => BarItem(list, "Open").PerformClick());
        }
    }
}
