/*
 * Lists every class in the open solution's C# files, with each class's properties, in a window.
 * The constructor binds the list box to ClassList and then fills it: FindClasses walks each
 * project's top-level items, and ProcessProjectItem recurses through their children. Each .cs file
 * is lexed and parsed, and its class names and property lines are added. Errors are shown in
 * message boxes, and a failure in one file does not stop the walk.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using EnvDTE;
using EnvDTE80;

namespace CodeGenUtils.DependencyAnalyser
{
	public class ClassForm : Form
	{
		private ListBox lbClasses;
		private readonly DTE2 app;
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lbClasses = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			this.lbClasses.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbClasses.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lbClasses.FormattingEnabled = true;
			this.lbClasses.Location = new System.Drawing.Point(0, 0);
			this.lbClasses.Name = "lbClasses";
			this.lbClasses.Size = new System.Drawing.Size(284, 264);
			this.lbClasses.TabIndex = 0;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(284, 264);
			this.Controls.Add(this.lbClasses);
			this.Name = "ClassForm";
			this.Text = "ClassForm";
			this.ResumeLayout(false);

		}

		public BindingList<String> ClassList = new BindingList<String>();

		public ClassForm(DTE2 app, AddIn addIn)
		{
			this.InitializeComponent();
			this.app = app;
			// The binding is made before FindClasses runs, so each Add on the BindingList appears
			// in the list box as it happens.
			lbClasses.DataSource = this.ClassList;
			try
			{
				FindClasses();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void FindClasses()
		{
			// Find all the classes.
			var sol = app.Solution;
			foreach (Project p in sol.Projects)
			{
				foreach (ProjectItem pi in p.ProjectItems)
				{
					ProcessProjectItem(pi);
				}
			}
		}

		/// <summary>
		/// Recursive exploration of the class tree.
		/// </summary>
		/// <param name="pi"></param>
		private void ProcessProjectItem(ProjectItem pi)
		{
			// Check whether this is a class.
			var extension = this.GetProjectItemPropValue(pi, "Extension");
			// An item with no Extension property gets null here, so only its children are walked.
			if (extension == ".cs")
			{
				var fileName = pi.get_FileNames(1);
				try
				{
					var lexer = new DDW.Lexer(new System.IO.StreamReader(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(fileName))));
					var tokens = lexer.Lex();
					var parser = new DDW.Parser(string.Empty);
					var cu = parser.Parse(tokens, lexer.StringLiterals);
					foreach (var ns in cu.Namespaces)
					{
						foreach (var cs in ns.Classes)
						{
							var className = cs.Name.Identifier;
							this.ClassList.Add(className);

							// Now iterate over the properties in the class to 
							// find what we can find.
							foreach (var prop in cs.Properties)
							{
								var type = prop.Type as DDW.TypeNode;
								// Only the first declared name is shown, as in "Public String
								// Name". If anything here throws, the catch below ends this file's
								// listing but keeps the rows already added.
								this.ClassList.Add(string.Format("{0} {1} {2}", prop.Modifiers, type.Identifier.GenericIdentifier, prop.Names[0].GenericIdentifier));
								if (prop.Getter != null)
								{
									this.ClassList.Add("    get");
								}
								if (prop.Setter != null)
								{
									this.ClassList.Add("    set");
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
			}
			// Children are visited even after a parse failure, because the catch sits inside the
			// extension check.
			foreach (ProjectItem child in pi.ProjectItems)
			{
				this.ProcessProjectItem(child);
			}
		}

		/// <summary>
		/// Helper to extract project item properties.
		/// </summary>
		/// <param name="pi"></param>
		/// <param name="prop"></param>
		/// <returns></returns>
		private string GetProjectItemPropValue(ProjectItem pi, string prop)
		{
			foreach (Property p in pi.Properties)
			{
				if (p.Name == prop)
				{
					// The first property with a matching name wins; a value that is not a string
					// gives null.
					return p.Value as string;
				}
			}
			return null;
		}
	}
}
