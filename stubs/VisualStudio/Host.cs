// The stand-in for Visual Studio itself (DTE2): it opens one project file on disk as a one-project
// solution, holds a selection and open documents, loads an add-in from its registration file and
// routes the add-in's commands. Paths are served as on Windows, with backslashes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EnvDTE;
using Extensibility;

namespace VisualStudio
{
    public class Host : StandIn
    {
        public Host(string projectFile) : base(typeof(EnvDTE80.DTE2), typeof(DTE))
        {
            Solution.Projects.List.Add(new Project(projectFile));
        }

        public Solution Solution { get; } = new Solution();

        public Host DTE => this;

        public Items<SelectedItem> SelectedItems { get; } = new Items<SelectedItem>(typeof(SelectedItems));

        public Commands Commands { get; } = new Commands();

        public Items<CommandBar> CommandBars { get; } = new Items<CommandBar>(typeof(Microsoft.VisualStudio.CommandBars.CommandBars))
        {
            List = { new CommandBar("Context Menus", new CommandBarControl("Project and Solution Context Menus", new CommandBar("Project and Solution Context Menus", new CommandBarControl("Item", new CommandBar("Item"))))) }
        };

        public Items<Document> Documents { get; } = new Items<Document>(typeof(Documents));

        public Document ActiveDocument { get; set; }

        // The commands of Visual Studio's own that were executed, such as "Edit.FormatDocument".
        public List<string> Executed { get; } = new List<string>();

        public Project Project => Solution.Projects.List[0];

        // Reads the add-in's registration file and connects it as on its first load.
        public AddIn LoadAddIn(string addInFile)
        {
            XNamespace ns = "http://schemas.microsoft.com/AutomationExtensibility";
            var addIn = XDocument.Load(addInFile).Descendants(ns + "Addin").Single();
            var assembly = System.Reflection.Assembly.LoadFrom(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(addInFile)), (string)addIn.Element(ns + "Assembly")));
            var className = (string)addIn.Element(ns + "FullClassName");
            var loaded = new AddIn { ProgID = className, Object = assembly.CreateInstance(className, false) };
            Array custom = new object[0];
            ((IDTExtensibility2)loaded.Object).OnConnection(As<object>(), ext_ConnectMode.ext_cm_UISetup, loaded.As<object>(), ref custom);
            return loaded;
        }

        public void Select(params ProjectItem[] items)
        {
            SelectedItems.List.Clear();
            SelectedItems.List.AddRange(items.Select(i => new SelectedItem { ProjectItem = i }));
        }

        public Window OpenFile(string viewKind, string fileName)
        {
            var document = new Document(this) { FullName = fileName };
            Documents.List.Add(document);
            document.Activate();
            return new Window { Document = document };
        }

        // An add-in's command goes to its QueryStatus, then, when enabled, to its Exec.
        public void ExecuteCommand(string commandName, string commandArgs)
        {
            Command command;
            // Visual Studio's own commands are not run in this stub: their names are only recorded
            // in Executed and the call returns, whereas Visual Studio would carry out the command,
            // such as formatting the document.
            if (!Commands.Routes.TryGetValue(commandName, out command))
            {
                Executed.Add(commandName);
                return;
            }
            var target = (IDTCommandTarget)command.AddIn.Object;
            var status = vsCommandStatus.vsCommandStatusUnsupported;
            object text = null, varIn = commandArgs, varOut = null;
            var handled = false;
            target.QueryStatus(commandName, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            if ((status & vsCommandStatus.vsCommandStatusEnabled) == 0)
                throw new InvalidOperationException("Command \"" + commandName + "\" is not available.");
            target.Exec(commandName, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
        }

        internal static string WindowsPath(string path) => System.IO.Path.GetFullPath(path).Replace('/', '\\');
    }

    public class Solution : StandIn
    {
        public Solution() : base(typeof(EnvDTE.Solution), typeof(EnvDTE80.Solution2))
        {
        }

        public Items<Project> Projects { get; } = new Items<Project>(typeof(Projects));
    }

    public class Project : StandIn
    {
        public Project(string projectFile) : base(typeof(EnvDTE.Project))
        {
            FileName = Host.WindowsPath(projectFile);
            Name = System.IO.Path.GetFileNameWithoutExtension(projectFile);
            var fullProjectFile = System.IO.Path.GetFullPath(projectFile);
            var folder = System.IO.Path.GetDirectoryName(fullProjectFile);
            var assemblyName = XDocument.Load(projectFile).Descendants().FirstOrDefault(e => e.Name.LocalName == "AssemblyName");
            Properties.List.Add(new Property { Name = "FullPath", Value = Host.WindowsPath(folder) + "\\" });
            Properties.List.Add(new Property { Name = "OutputFileName", Value = (assemblyName == null ? Name : assemblyName.Value) + ".dll" });
            ProjectItem.AddTree(ProjectItems, folder, fullProjectFile);
        }

        public string FileName { get; }

        public Items<Property> Properties { get; } = new Items<Property>(typeof(Properties));

        public ProjectItems ProjectItems { get; } = new ProjectItems();

        // The item of a file anywhere in the project, or null.
        public ProjectItem Find(string path) => ProjectItem.Find(ProjectItems, Host.WindowsPath(path));
    }

    public class Property : StandIn
    {
        public Property() : base(typeof(EnvDTE.Property))
        {
        }

        public object Value { get; set; }
    }

    public class ProjectItem : StandIn
    {
        public ProjectItem(string path) : base(typeof(EnvDTE.ProjectItem))
        {
            Path = Host.WindowsPath(path);
            Name = System.IO.Path.GetFileName(path);
            Properties.List.Add(new Property { Name = "Extension", Value = System.IO.Path.GetExtension(path) });
        }

        public string Path { get; }

        public Items<Property> Properties { get; } = new Items<Property>(typeof(Properties));

        public ProjectItems ProjectItems { get; } = new ProjectItems();

        /// <summary>
        /// The index is ignored in this stub, which gives the item's single path for any index; in
        /// Visual Studio the index, counted from 1, picks one of the item's files.
        /// </summary>
        public string get_FileNames(short index) => Path;

        // The files and folders under a folder, leaving out bin/, obj/ and the project file.
        internal static void AddTree(ProjectItems items, string folder, string fullProjectFile)
        {
            foreach (var entry in Directory.GetFileSystemEntries(folder).OrderBy(e => e, StringComparer.Ordinal))
            {
                var name = System.IO.Path.GetFileName(entry);
                if (name == "bin" || name == "obj" || entry == fullProjectFile)
                    continue;
                var item = items.AddFromFile(entry);
                if (Directory.Exists(entry))
                    AddTree(item.ProjectItems, entry, fullProjectFile);
            }
        }

        internal static ProjectItem Find(ProjectItems items, string path)
        {
            return items.List.Select(i => i.Path == path ? i : Find(i.ProjectItems, path)).FirstOrDefault(i => i != null);
        }
    }

    public class ProjectItems : Items<ProjectItem>
    {
        public ProjectItems() : base(typeof(EnvDTE.ProjectItems))
        {
        }

        public ProjectItem AddFromFile(string fileName)
        {
            var item = new ProjectItem(fileName);
            List.Add(item);
            return item;
        }
    }

    public class SelectedItem : StandIn
    {
        public SelectedItem() : base(typeof(EnvDTE.SelectedItem))
        {
        }

        public ProjectItem ProjectItem { get; set; }
    }

    public class Window : StandIn
    {
        public Window() : base(typeof(EnvDTE.Window))
        {
        }

        public Document Document { get; set; }

        public bool Visible { get; set; }
    }

    public class Document : StandIn
    {
        readonly Host host;

        public Document(Host host) : base(typeof(EnvDTE.Document))
        {
            this.host = host;
        }

        public string FullName { get; set; }

        public void Activate() => host.ActiveDocument = this;

        /// <summary>
        /// The save argument is ignored and nothing is written to disk, whereas Visual Studio
        /// saves, discards or prompts for changes as the argument asks.
        /// </summary>
        public void Close(vsSaveChanges save)
        {
            host.Documents.List.Remove(this);
            host.ActiveDocument = host.Documents.List.LastOrDefault();
        }
    }
}
