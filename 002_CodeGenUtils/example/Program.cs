using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VisualStudio;

namespace CodeGenUtils.Example
{
    /// <summary>
    /// Does what Visual Studio does with the DependencyAnalyser add-in, in the stand-in: opens the
    /// project file, loads the add-in, analyses the .cs file and shows the class list.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var host = new Host(args[0]);
            host.LoadAddIn(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DependencyAnalyser.AddIn"));
            var item = host.Project.Find(args[1]);
            host.Select(item);
            host.ExecuteCommand("DependencyAnalyser.Connect.Analyse", string.Empty);
            foreach (var companion in item.ProjectItems.List)
                Console.WriteLine("The companion file went to " + companion.Path);
            host.ExecuteCommand("DependencyAnalyser.Connect.DependencyAnalyser", string.Empty);
            Application.Run(Application.OpenForms.Cast<Form>().Last());
        }
    }
}
