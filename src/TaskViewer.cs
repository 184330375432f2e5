/*
 * Carries out two task actions: showing a task's recorded history and editing the shared task
 * filter. PerformAction chooses by key and casts args to the type that action needs, so a caller
 * must send a task's NewEventArgs for history and a TaskFilterEventArgs for the filter. Both
 * actions build their controls at call time and show them modally in the common OK/Cancel dialog
 * over the main form. The filter action writes its choices into TaskFilter, where the load worker
 * reads them, and then reloads the list that asked.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Task.Components;
using PELDEBEX.Library.BasePanels;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Task;

namespace PELDEBEX.Client.Task.Viewer
{
    // The task viewer module: it shows a task's recorded history and the task list's filter.
    [ModuleAttribute("Task.Module.Viewer")]
    public class TaskViewerModule : IModule
    {
        /// <summary>
        /// Always returns null, and a key other than the two is ignored. The sender is treated as
        /// the list to reload only when it is a task list panel; otherwise it becomes null.
        /// </summary>
        public System.EventArgs PerformAction<T, TKey>(TKey key, object sender, System.EventArgs args)
        {
            if (key.Equals(TaskKeys.ViewHistory))
                ShowHistory(((NewEventArgs<ServerCluster.Task.Task>)args).Item);
            else if (key.Equals(TaskKeys.Filter))
                ShowFilter((TaskFilterEventArgs)args, sender as BaseListPanel<ServerCluster.Task.Task>);
            return null;
        }

        private static void ShowHistory(ServerCluster.Task.Task task)
        {
            var list = new ListView { View = View.Details, FullRowSelect = true };
            foreach (string column in new[] { "Time", "User", "Progress", "Status" })
                list.Columns.Add(LanguageService.GetString("Task.History." + column), 95);
            // Each time is converted to local time and formatted with the short pattern "g".
            // Progress gets a percent sign, so 40 shows as "40%".
            foreach (TaskHistory entry in ServerProvider.Server.TaskDB.ReadHistory(task.Id))
                list.Items.Add(new ListViewItem(new[] { entry.Time.ToLocalTime().ToString("g"), UserDB.UserFromUserId(entry.UserId).Name, entry.PercentComplete + "%", entry.StatusName }));
            // The dialog is disposed when it closes, and its OK or Cancel result is not used.
            using (var dialog = new PELDEBEXDialog(LanguageService.GetString("Task.Dialog.History") + " - " + task.Subject, list))
                dialog.ShowDialog(Global.Global.FrmMain);
        }

        // A status, and a parent only when the args ask for it; OK stores them and reloads the list that asked.
        private static void ShowFilter(TaskFilterEventArgs args, BaseListPanel<ServerCluster.Task.Task> taskList)
        {
            TaskFilter filter = TaskFilter.InstanceOf();
            // The statuses keep the server's order, and the combo's indexes refer to that order.
            var statuses = ServerProvider.Server.TaskPropertyDB.ReadAll().Where(p => p.PropertyType == TaskPropertyType.Status).ToList();
            // Companies come before projects in one list, so a single parent index can pick either
            // kind.
            var parents = ServerProvider.Server.EntityDB.ReadAll(EntityType.Company).Concat(ServerProvider.Server.EntityDB.ReadAll(EntityType.Project)).ToList();
            // FindIndex gives -1 when the current value is in neither list, for example a status
            // of Guid.Empty or a null parent, and Combo turns -1 into the "any" entry.
            ComboBox statusCombo = Combo(statuses.Select(s => s.Name), statuses.FindIndex(s => s.Id == filter.StatusId));
            // The parent combo is built even when it stays hidden, but its selection is then
            // ignored on OK.
            ComboBox parentCombo = Combo(parents.Select(p => p.Name), parents.FindIndex(p => p.Equals(filter.Parent)));
            var content = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown };
            content.Controls.Add(new Label { Text = LanguageService.GetString("Task.Filter.Status"), AutoSize = true });
            content.Controls.Add(statusCombo);
            if (args.IfShowParentCombo)
            {
                content.Controls.Add(new Label { Text = LanguageService.GetString("Task.Filter.Parent"), AutoSize = true });
                content.Controls.Add(parentCombo);
            }
            using (var dialog = new PELDEBEXDialog(LanguageService.GetString("Task.Dialog.Filter"), content))
            {
                if (dialog.ShowDialog(Global.Global.FrmMain) != DialogResult.OK)
                    return;
                // Row 0 is the "any" entry, so the list index is one less than the combo index.
                // For example, combo index 3 selects statuses[2], and index 0 stores Guid.Empty.
                filter.StatusId = statusCombo.SelectedIndex > 0 ? statuses[statusCombo.SelectedIndex - 1].Id : Guid.Empty;
                // When the parent combo was hidden, the parent is cleared rather than kept, even
                // if one was set before.
                filter.Parent = args.IfShowParentCombo && parentCombo.SelectedIndex > 0 ? parents[parentCombo.SelectedIndex - 1] : null;
            }
            // The reload runs after the dialog has been disposed, and only when the action was
            // sent by a task list.
            if (taskList != null)
                taskList.RefreshData();
        }

        // The first entry lets anything through; selectedIndex is the index among the names, -1 for that entry.
        private static ComboBox Combo(System.Collections.Generic.IEnumerable<string> names, int selectedIndex)
        {
            var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 250 };
            combo.Items.Add(LanguageService.GetString("Task.Filter.Any"));
            combo.Items.AddRange(names.Cast<object>().ToArray());
            // Adding one maps -1 to row 0, the "any" entry, and name i to row i + 1.
            combo.SelectedIndex = selectedIndex + 1;
            return combo;
        }
    }
}
