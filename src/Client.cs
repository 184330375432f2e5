/*
 * Holds the client's process-wide state and thin services: saved settings, the task filter, the
 * logged-in user and main window, translated texts, placeholder icons, message boxes owned by the
 * main window, and the server connection with its lookups. ItemList reads its key=value file on
 * first use and writes it only when SaveConfig is called; its typed accessors store enum names and
 * parse them back. Setting ServerProvider.Server wires the server's task messages into the
 * framework's DefaultModule. The Cache classes all read through that same server, so it must be
 * set before any of them is used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Task.Components;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Task;

namespace PELDEBEX.Client.Config
{
    // The client's saved settings, kept as key=value lines in ConfigFile.
    public class ItemList
    {
        /// <summary>
        /// Lies under the per-user application data folder. It is not readonly, so it can point
        /// elsewhere before the first read.
        /// </summary>
        public static string ConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PELDEBEX", "ItemList.config");
        /// <summary>
        /// Filled on first use by InstanceOf. ReadConfig replaces it, dropping any values that were
        /// set but not saved.
        /// </summary>
        private static ItemList s_instance;
        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

        public static ItemList InstanceOf()
        {
            if (s_instance == null)
                ReadConfig();
            return s_instance;
        }

        // Reads the saved settings; without a file every setting has its default.
        public static void ReadConfig()
        {
            s_instance = new ItemList();
            if (File.Exists(ConfigFile))
                foreach (string line in File.ReadAllLines(ConfigFile).Where(l => l.Contains('=')))
                    s_instance.m_values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
        }

        public void SaveConfig()
        {
            // Creates the folder first, since writing the file needs it; the call does nothing
            // when the folder exists.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            File.WriteAllLines(ConfigFile, m_values.Select(v => v.Key + "=" + v.Value));
        }

        private static T Get<T>(string key, T defaultValue)
        {
            string value;
            // Set stores values as enum names, so Enum.Parse reads them back; a missing key gives
            // the default.
            return InstanceOf().m_values.TryGetValue(key, out value) ? (T)Enum.Parse(typeof(T), value) : defaultValue;
        }

        private static void Set(string key, object value)
        {
            // Changes only the values in memory; the file changes when SaveConfig runs.
            InstanceOf().m_values[key] = value.ToString();
        }

        public static class Task
        {
            public static EntityLevel GetEntityLevel(EntityType entityType)
            {
                // Uses one key per entity type, such as "Task.EntityLevel.Project". It gives
                // Company when nothing is saved for that type.
                return Get("Task.EntityLevel." + entityType, EntityLevel.Company);
            }

            public static void SetEntityLevel(EntityType entityType, EntityLevel level)
            {
                Set("Task.EntityLevel." + entityType, level);
            }
        }

        public static class Email
        {
            public static ItemDirection CompanyItemDirection
            {
                // Outbox when nothing is saved.
                get { return Get("Email.CompanyItemDirection", ItemDirection.Outbox); }
                set { Set("Email.CompanyItemDirection", value); }
            }
        }
    }

    // The task list's filter: a status and a parent entity; an empty status or no parent lets every task through.
    public class TaskFilter
    {
        /// <summary>
        /// A single filter shared by the whole process; its values last as long as the process.
        /// </summary>
        private static readonly TaskFilter s_instance = new TaskFilter();

        public static TaskFilter InstanceOf()
        {
            return s_instance;
        }

        public Guid StatusId { get; set; }
        public EntityBase Parent { get; set; }

        public bool IsDefault
        {
            // Guid.Empty is also the value Task.StatusId gives a task with no status.
            get { return StatusId == Guid.Empty && Parent == null; }
        }
    }
}

namespace PELDEBEX.Client.Global
{
    public static class Global
    {
        /// <summary>
        /// Set by Program.Start before the main window is made. PermissionDB compares task owners
        /// with it.
        /// </summary>
        public static Guid LoginUserId { get; set; }
        /// <summary>
        /// The owner window for the message boxes shown through the helper below.
        /// </summary>
        public static Form FrmMain { get; set; }
    }
}

namespace PELDEBEX.Client.Language
{
    public static class LanguageService
    {
        private static Dictionary<string, string> s_texts;

        // The texts of Language.txt beside the program (key=text lines); an unknown key returns the key.
        public static string GetString(string key)
        {
            // Read once, on the first call, from the program's folder; each line is split at its
            // first '='.
            if (s_texts == null)
                s_texts = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language.txt")).Where(l => l.Contains('='))
                    .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
            string text;
            // An unknown key comes back unchanged, so "Main.Caption" shows as that text.
            return s_texts.TryGetValue(key, out text) ? text : key;
        }
    }
}

namespace PELDEBEX.Client.Icon
{
    // No art ships with the client: every image is a blank placeholder.
    public static class ControlIconList
    {
        /// <summary>
        /// Indices into ImageList, which holds four images, so each constant is in range.
        /// </summary>
        public const int Task = 0, Attachment = 1, Company = 2, Project = 3;
        public static readonly ImageList ImageList = Blank(4);
        public static readonly ImageList TaskPriorityIcons = Blank(3);
        public static readonly ImageList TaskStatusIcons = Blank(5);

        private static ImageList Blank(int count)
        {
            var list = new ImageList();
            for (int i = 0; i < count; i++)
            {
                // Makes 16×16 images, each outlined in silver from (2,2) to (13,13).
                var image = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(image))
                    g.DrawRectangle(Pens.Silver, 2, 2, 11, 11);
                list.Images.Add(image);
            }
            return list;
        }
    }
}

namespace PELDEBEX.Library.FormLibrary
{
    public static class PELDEBEXMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.None,
            MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            // The main window owns the box, so the box stays in front of it while open.
            return MessageBox.Show(PELDEBEX.Client.Global.Global.FrmMain, text, caption, buttons, icon, defaultButton);
        }
    }
}

namespace PELDEBEX.Client.Access.Proxy
{
    public static class ServerProvider
    {
        private static PELDEBEXServer s_server;

        // The server connection; its task messages go on to the framework's default module.
        public static PELDEBEXServer Server
        {
            get { return s_server; }
            set
            {
                s_server = value;
                // Attaches the handler on each assignment. The handler raises "TaskChanged" with
                // the task, which reaches the DefaultModule handlers registered for
                // TaskMessageType.TaskChanged.
                value.TaskChanged += task => ModuleInfoCollection.DefaultModule.RaiseEvent(TaskMessageType.TaskChanged, task);
            }
        }
    }
}

namespace PELDEBEX.Client.Access.Cache.Shared
{
    using PELDEBEX.Client.Access.Proxy;

    public static class CommonDB
    {
        public static IEntityItem GetEntityItem(EntityBase entity)
        {
            // Every lookup here goes through the current server, so ServerProvider.Server must be
            // set first.
            return ServerProvider.Server.EntityDB.Read(entity);
        }
    }

    public static class UserDB
    {
        public static IList<EntityItem> ReadAll()
        {
            return ServerProvider.Server.EntityDB.ReadAll(EntityType.User);
        }

        public static EntityItem UserFromUserId(Guid id)
        {
            // Builds a key of type User with the given id; EntityBase equality is by type and id.
            return ServerProvider.Server.EntityDB.Read(new EntityBase(EntityType.User, id));
        }
    }

    public static class ProjectDB
    {
        public static ProjectItem ProjectFromProjectId(Guid id)
        {
            // The cast requires the item read to be a ProjectItem.
            return (ProjectItem)ServerProvider.Server.EntityDB.Read(new EntityBase(EntityType.Project, id));
        }
    }

    public static class PermissionDB
    {
        // Each task must be the logged-in user's own, or the user must hold the right on it.
        public static bool IsAuthorized(NewEventArgs<ServerCluster.Task.Task>[] items, AccessRight right)
        {
            Guid userId = PELDEBEX.Client.Global.Global.LoginUserId;
            // All is true for an empty array. The owner check comes first, so an owned task never
            // reaches the grant check: for one owned task and one granted task the result is true.
            return items.All(a => a.Item.OwnerId == userId || ServerProvider.Server.PermissionDB.IsGranted(userId, a.Item.Id, right));
        }
    }
}
