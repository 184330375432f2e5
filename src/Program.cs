/*
 * Starts the client and shows the main window. Start sets up, in order, the server, the logged-in
 * user, the config, logging and the module registrations. It then builds the main window, which
 * needs the registered task list module and the server's entities. The window shows companies,
 * projects and contacts as a tree by their relations. Selecting a node sends the task list module
 * a load action with the entity, its parent and their relation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using log4net.Config;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Task.ListPanel;
using PELDEBEX.Client.Task.Viewer;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;

namespace PELDEBEX.Client
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // The data file's path is the first argument; without one, args[0] throws.
            Application.Run(Start(args[0]));
        }

        // Connects to the server stand-in filled from dataFile, signs in, reads the config, starts logging,
        // registers the modules and makes the main window.
        public static Form Start(string dataFile)
        {
            // Set first, because the setter hooks task messages and every lookup below reads
            // through this server.
            ServerProvider.Server = new PELDEBEXServer(dataFile);
            // A plain stand-in for sign-in: the data's first user is logged in.
            Global.Global.LoginUserId = UserDB.ReadAll().First().Id;
            ItemList.ReadConfig();
            // log4net's basic setup, which logs to the console.
            BasicConfigurator.Configure();
            // The registrations must come before FrmMain, which looks modules up by key.
            ModuleInfoCollection.InstanceOf().Register(typeof(ctrlTaskList));
            ModuleInfoCollection.InstanceOf().Register(typeof(TaskViewerModule));
            // Global.FrmMain is set only after the constructor returns, so message boxes shown
            // during construction have no owner window.
            return Global.Global.FrmMain = new FrmMain();
        }
    }

    // The main window: a navigation tree of the companies, projects and contacts, each under the entity it is
    // related to, and the task list beside it.
    public class FrmMain : Form
    {
        private readonly TreeView m_navigation = new TreeView { Dock = DockStyle.Left, Width = 220, HideSelection = false };

        public FrmMain()
        {
            Text = LanguageService.GetString("Main.Caption");
            ClientSize = new Size(1100, 560);
            // Created as primary, so Actions.PerformAction in OnNodeSelected reaches this
            // instance; the module must be a Control.
            var taskList = (Control)ModuleInfoCollection.InstanceOf()["Task.Module.ListPanel"].CreateModule(true);
            taskList.Dock = DockStyle.Fill;
            Controls.Add(taskList);
            // Added after the task list so that docking places it at the left first and the task
            // list fills the rest.
            Controls.Add(m_navigation);

            PELDEBEXServer server = ServerProvider.Server;
            IList<EntityRelation> relations = server.EntityRelationDB.ListAll();
            var entities = new[] { EntityType.Company, EntityType.Project, EntityType.Contact }.SelectMany(server.EntityDB.ReadAll).ToList();
            // Roots are entities that are no relation's child. An entity that is the child of
            // several parents appears under each of them.
            foreach (EntityItem entity in entities.Where(e => !relations.Any(r => r.Child.Equals(e))))
                m_navigation.Nodes.Add(Node(entity, EntityRelationType.None, entities, relations));
            m_navigation.ExpandAll();
            m_navigation.AfterSelect += OnNodeSelected;
        }

        private static TreeNode Node(EntityItem entity, EntityRelationType relation, List<EntityItem> entities, IList<EntityRelation> relations)
        {
            var node = new TreeNode(entity.Name) { Tag = Tuple.Create(entity, relation) };
            foreach (EntityRelation child in relations.Where(r => r.Parent.Equals(entity)))
                node.Nodes.Add(Node(entities.First(e => e.Equals(child.Child)), child.RelationType, entities, relations));
            return node;
        }

        private static EntityArgs Args(TreeNode node)
        {
            EntityItem entity = ((Tuple<EntityItem, EntityRelationType>)node.Tag).Item1;
            // Uses the entity's own SystemId; Guid.Empty makes IfSystem false.
            return new EntityArgs(entity, entity.SystemId);
        }

        private void OnNodeSelected(object sender, TreeViewEventArgs e)
        {
            // A top-level node gets a Root parent with empty ids.
            EntityArgs parent = e.Node.Parent == null ? new EntityArgs(new EntityBase(EntityType.Root, Guid.Empty), Guid.Empty) : Args(e.Node.Parent);
            var args = new MultiEntityArgs(new[] { Args(e.Node) }, parent, ((Tuple<EntityItem, EntityRelationType>)e.Node.Tag).Item2);
            // A project under a company by BelongsTo sends entities [project], parent company and
            // relation BelongsTo. The result is ignored.
            Actions.PerformAction<ServerCluster.Task.Task, string>("Task.Module.ListPanel", "Task.ListPanel.SupportedKeys.Load", this, args);
        }
    }
}
