using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CodeGenUtils.DependencyAnalyser;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Garnoza.Extras;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using VisualStudio;
using Xunit;

namespace CodeGen.Tests
{
    public class AddInTests
    {
        /// <summary>
        /// First and Last raise their own notification, FullName reads both of them, and Town reads
        /// address.City, which gives the companion its dependencies. NotifyPropertyChanged is not
        /// declared here, so this text compiles only together with another partial part that
        /// supplies it.
        /// </summary>
        const string Person = @"namespace Sample.People
{
    // The class of people, with a name and a town.
    public partial class Person
    {
        string first, last;
        Address address = new Address();
        public string First { get { return first; } set { first = value; NotifyPropertyChanged(""First""); } }
        public string Last { get { return last; } set { last = value; NotifyPropertyChanged(""Last""); } }
        public string FullName { get { return First[0] + "". "" + Last; } }
        public string Town { get { return address.City; } }
    }
}
";
        /// <summary>
        /// CityChanged is the event the companion is expected to hook so that a change of the city
        /// is reported as a change of Town.
        /// </summary>
        const string Address = "namespace Sample.People { public class Address { public event System.EventHandler CityChanged; public string City { get; set; } } }";

        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly Host host;
        readonly VisualStudio.AddIn addIn;

        // A project with Person.cs, Places/Address.cs and notes.txt, loaded with the add-in.
        public AddInTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "Places"));
            File.WriteAllText(Path.Combine(folder, "Sample.csproj"), "<Project Sdk=\"Microsoft.NET.Sdk\" />");
            File.WriteAllText(Path.Combine(folder, "Person.cs"), Person);
            File.WriteAllText(Path.Combine(folder, "Places/Address.cs"), Address);
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "notes");
            host = new Host(Path.Combine(folder, "Sample.csproj"));
            addIn = host.LoadAddIn(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DependencyAnalyser.AddIn"));
        }

        /// <summary>
        /// References only the core library and the assembly of INotifyPropertyChanged, with
        /// release optimization. A failed emit fails the calling test and shows every diagnostic;
        /// on success the image bytes are ready for Assembly.Load or to be written out as a DLL.
        /// </summary>
        static byte[] Compile(params string[] sources)
        {
            var compilation = CSharpCompilation.Create("Sample", sources.Select(s => CSharpSyntaxTree.ParseText(s)),
                new[] { typeof(object), typeof(INotifyPropertyChanged) }.Select(t => MetadataReference.CreateFromFile(t.Assembly.Location)),
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, optimizationLevel: OptimizationLevel.Release));
            var stream = new MemoryStream();
            var result = compilation.Emit(stream);
            Assert.True(result.Success, string.Join("\n", result.Diagnostics));
            return stream.ToArray();
        }

        [Fact]
        public void UISetupPutsAnalyseFirstAndRegistersBothCommands()
        {
            var item = host.CommandBars["Context Menus"].Controls["Project and Solution Context Menus"].Controls["Item"];
            Assert.Equal("DependencyAnalyser.Connect.Analyse", item.Controls.List[0].Command.Name);
            Assert.Equal(new[] { "DependencyAnalyser.Connect.Analyse", "DependencyAnalyser.Connect.DependencyAnalyser" }, host.Commands.Routes.Keys);
            // Connecting a second time in UI-setup mode must not add a second button, so the Item
            // bar still holds exactly one control afterwards.
            Array custom = new object[0];
            ((IDTExtensibility2)addIn.Object).OnConnection(host.As<object>(), ext_ConnectMode.ext_cm_UISetup, addIn.As<object>(), ref custom);
            Assert.Single(item.Controls.List);
        }

        [Fact]
        public void AnalyseIsEnabledForCsFilesOnly()
        {
            var status = vsCommandStatus.vsCommandStatusUnsupported;
            object text = null;
            // The same status variable is reused for both queries, so the second query has to
            // overwrite it: a .cs item gives Enabled plus Supported, and the text file gives
            // Invisible alone.
            host.Select(host.Project.Find(Path.Combine(folder, "Person.cs")));
            ((IDTCommandTarget)addIn.Object).QueryStatus("DependencyAnalyser.Connect.Analyse", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            Assert.Equal(vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported, status);
            host.Select(host.Project.Find(Path.Combine(folder, "notes.txt")));
            ((IDTCommandTarget)addIn.Object).QueryStatus("DependencyAnalyser.Connect.Analyse", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            Assert.Equal(vsCommandStatus.vsCommandStatusInvisible, status);
        }

        [Fact]
        public void AnalyseWritesACompanionThatNotifiesDependents()
        {
            // The release build stands where an earlier companion gave the class NotifyPropertyChanged.
            Directory.CreateDirectory(Path.Combine(folder, "bin/release"));
            // The third source gives Person an empty NotifyPropertyChanged; without it the setters
            // of First and Last would not compile.
            File.WriteAllBytes(Path.Combine(folder, "bin/release/Sample.dll"), Compile(Person, Address, "namespace Sample.People { partial class Person { void NotifyPropertyChanged(string name) { } } }"));
            var person = host.Project.Find(Path.Combine(folder, "Person.cs"));
            host.Select(person);
            host.ExecuteCommand("DependencyAnalyser.Connect.Analyse", string.Empty);

            // The companion is written next to Person.cs as Person.Deps.cs, and it must also
            // appear as the only child item of Person.cs in the project.
            var companion = File.ReadAllText(Path.Combine(folder, "Person.Deps.cs"));
            Assert.Contains("namespace Sample.People", companion);
            Assert.Contains("      dependencies.Add(\"First\", new [] { \"FullName\" });", companion);
            Assert.Contains("      dependencies.Add(\"Last\", new [] { \"FullName\" });", companion);
            Assert.Contains("      address.CityChanged += delegate(object sender, System.EventArgs e) {\n        NotifyPropertyChanged(\"Town\");", companion);
            Assert.EndsWith("\\Person.Deps.cs", person.ProjectItems.List.Single().Path);

            // Here the companion takes the place of the empty helper. Setting First must raise
            // First and then FullName, in that order, which shows that the dependency table is in
            // use.
            var instance = (INotifyPropertyChanged)System.Reflection.Assembly.Load(Compile(Person, Address, companion)).CreateInstance("Sample.People.Person");
            var changed = new List<string>();
            instance.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            instance.GetType().GetProperty("First").SetValue(instance, "Ada");
            Assert.Equal(new[] { "First", "FullName" }, changed);
        }

        [Fact]
        public void ClassListShowsTheProjectsClassesAndProperties()
        {
            // The form is found among the open forms and closed before the check, and ClassList is
            // still read from it afterwards. Person comes before Address in the expected list,
            // matching the project's item order: entries are added in ordinal order, and
            // "Person.cs" sorts before the "Places" folder because 'e' comes before 'l'.
            // Properties carry their modifier and type, accessors are indented four spaces, and
            // fields and events are not listed.
            host.ExecuteCommand("DependencyAnalyser.Connect.DependencyAnalyser", string.Empty);
            var form = Application.OpenForms.OfType<ClassForm>().Single();
            form.Close();
            Assert.Equal(new[] { "Person", "Public string First", "    get", "    set", "Public string Last", "    get", "    set",
                "Public string FullName", "    get", "Public string Town", "    get", "Address", "Public string City", "    get", "    set" }, form.ClassList);
        }

        [Fact]
        public void UtilWorksOnTheProjectInVisualStudio()
        {
            var app = host.As<DTE2>();
            var project = host.Project.As<EnvDTE.Project>();
            Assert.Equal(new[] { "Person.cs", "Places\\Address.cs" }.Select(f => host.Project.Find(Path.Combine(folder, f)).Path), Util.GetProjectFiles(project));
            // FullPath is the project folder with forward slashes turned into backslashes and one
            // trailing backslash added.
            Assert.Equal(folder.Replace('/', '\\') + "\\", Util.GetProjectProperty(project, "FullPath"));
            // An unknown property name gives the text "Not found" instead of throwing.
            Assert.Equal("Not found", Util.GetProjectProperty(project, "Nothing"));

            // Saving must write the file into the project folder, add it as the last top-level
            // item, make it the active document, and run Edit.FormatDocument exactly once.
            Util.SaveDataAndAddToProject(app, project, "Made.cs", "class Made { }", true);
            Assert.Equal("class Made { }", File.ReadAllText(Path.Combine(folder, "Made.cs")));
            Assert.Equal("Made.cs", host.Project.ProjectItems.List.Last().Name);
            Assert.EndsWith("Made.cs", host.ActiveDocument.FullName);
            Assert.Equal(new[] { "Edit.FormatDocument" }, host.Executed);

            // After the reformat with false, one document is still open and exactly one more
            // Visual Studio command has run, making two in all.
            Util.SpecialReformat(app, host.ActiveDocument.FullName, false);
            Assert.Single(host.Documents.List);
            Assert.Equal(2, host.Executed.Count);
        }
    }
}
