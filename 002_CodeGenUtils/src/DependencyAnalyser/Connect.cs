using System;
using Extensibility;
using EnvDTE;
using EnvDTE80;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DependencyAnalyser
{
	/// <summary>The object for implementing an Add-in.</summary>
	/// <seealso class='IDTExtensibility2' />
	public class Connect : IDTExtensibility2, IDTCommandTarget
	{
		DTE2 app;
		AddIn addIn;
		
		/// <summary>Implements the constructor for the Add-in object. Place your initialization code within this method.</summary>
		public Connect()
		{
		}
		
		/// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
		/// <param term='application'>Root object of the host application.</param>
		/// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
		/// <param term='addInInst'>Object representing this Add-in.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			app = (DTE2)application;
			addIn = (AddIn)addInInst;
			if (connectMode == ext_ConnectMode.ext_cm_UISetup)
			{
				object[] contextGUIDS = new object[] { };
				Commands2 commands = (Commands2)app.Commands;
				try
				{
					Microsoft.VisualStudio.CommandBars.CommandBars cb = app.CommandBars as Microsoft.VisualStudio.CommandBars.CommandBars;
					Microsoft.VisualStudio.CommandBars.CommandBar contextMenus = cb["Context Menus"];
					Microsoft.VisualStudio.CommandBars.CommandBarControl projectSolutionContext = contextMenus.Controls["Project and Solution Context Menus"];
					Microsoft.VisualStudio.CommandBars.CommandBarControl itemContext = (projectSolutionContext as Microsoft.VisualStudio.CommandBars.CommandBarPopup).Controls["Item"];
					// Registered as supported and enabled; 206 selects the icon shown beside the
					// text. The command's full name becomes "DependencyAnalyser.Connect.Analyse",
					// which QueryStatus and Exec match against.
					Command analyseCommand = commands.AddNamedCommand2(addIn, "Analyse", "Analyse Dependencies", "Analyses property dependencies in a class.", true, 206, ref contextGUIDS, (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled, (int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);
					// Position 1 places the button first in the item context menu of Solution
					// Explorer.
					analyseCommand.AddControl((itemContext as Microsoft.VisualStudio.CommandBars.CommandBarPopup).CommandBar, 1);
					// The class list has no menu control; the host runs it by its full name,
					// "DependencyAnalyser.Connect.DependencyAnalyser".
					commands.AddNamedCommand2(addIn, "DependencyAnalyser", "Class List", "Lists the classes and properties of the solution.", true, 0, ref contextGUIDS, (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled, (int)vsCommandStyle.vsCommandStyleText, vsCommandControlType.vsCommandControlTypeButton);
				}
				catch (ArgumentException)
				{
					
					// If we are here, then the exception is probably because a command with that name
					//  already exists. If so there is no need to recreate the command and we can 
					//  safely ignore the exception.
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.ToString());
					throw ex;
				}
			}
		}
		
		/// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
		/// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
		}
		
		/// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref Array custom)
		{
		}
		
		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref Array custom)
		{
		}
		
		/// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref Array custom)
		{
		}
		
		/// <summary>Implements the QueryStatus method of the IDTCommandTarget interface. This is called when the command's availability is updated</summary>
		/// <param term='commandName'>The name of the command to determine state for.</param>
		/// <param term='neededText'>Text that is needed for the command.</param>
		/// <param term='status'>The state of the command in the user interface.</param>
		/// <param term='commandText'>Text requested by the neededText parameter.</param>
		/// <seealso class='Exec' />
		public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			if (neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
			{
				if (commandName == "DependencyAnalyser.Connect.Analyse")
				{
					// Only enable analyse if we're looking at a .cs file
					bool ok = true;
					// One non-.cs file anywhere in the selection hides the command for the whole
					// selection, as does a project or solution node, which has no project item; an
					// empty selection leaves it enabled.
					foreach (SelectedItem se in app.DTE.SelectedItems)
					{
						if (se.ProjectItem == null || !se.ProjectItem.get_FileNames(1).EndsWith(".cs"))
							ok = false;
					}
					if (ok)
						status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
					else
						status = vsCommandStatus.vsCommandStatusInvisible;
				}
				else if (commandName == "DependencyAnalyser.Connect.DependencyAnalyser")
				{
					status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
				}
			}
		}

		/// <summary>Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.</summary>
		/// <param term='commandName'>The name of the command to execute.</param>
		/// <param term='executeOption'>Describes how the command should be run.</param>
		/// <param term='varIn'>Parameters passed from the caller to the command handler.</param>
		/// <param term='varOut'>Parameters passed from the command handler to the caller.</param>
		/// <param term='handled'>Informs the caller if the command was handled or not.</param>
		/// <seealso class='Exec' />
		public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			handled = false;
			if(executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
			{
				if(commandName == "DependencyAnalyser.Connect.DependencyAnalyser")
				{
					handled = true;
					ShowClasses();
				}
				else if (commandName == "DependencyAnalyser.Connect.Analyse")
				{
					handled = true;
					AnalyseDeps();
				}
			}
		}

		private void AnalyseDeps()
		{
			foreach (SelectedItem se in app.DTE.SelectedItems)
			{
				try
				{
					// Get the project for the file
					var p = GetProject(se);
					if (p == null)
						continue;

					// Locate the built assembly
					var projectFilePath = GetProjectProperty("FullPath", p.Properties);
					var outputFile = GetProjectProperty("OutputFileName", p.Properties);
					// Only the Release output under bin\release is looked for; a Debug-only build
					// counts as missing.
					var assemblyPath = System.IO.Path.Combine(System.IO.Path.Combine(projectFilePath, @"bin\release\"), outputFile);
					if (!System.IO.File.Exists(assemblyPath))
					{
						System.Windows.Forms.MessageBox.Show(string.Format("The add-in expected to find an assembly at {0}." + System.Environment.NewLine + "Please build the project.", assemblyPath));
						continue;
					}

					// Read the class list from the file.
					var classList = new List<string>();
					var classFileName = se.ProjectItem.get_FileNames(1);
					var content = System.IO.File.ReadAllText(classFileName);
					// Every word "class" before white space is collected, but not one on a line
					// after a "/" (as in "//" and "/*") or a quote, nor on a block comment's "*"
					// line, and the name is read from six characters after the match. The inner loop
					// can run past the end of the text and throw, which the outer catch reports.
					for (int i = 0; (i = content.IndexOf("class", i)) != -1; i++)
					{
						var lineStart = content.LastIndexOf('\n', i) + 1;
						var before = content.Substring(lineStart, i - lineStart);
						if ((i > 0 && (char.IsLetterOrDigit(content[i - 1]) || content[i - 1] == '_')) || !char.IsWhiteSpace(content, i + 5)
							|| before.Contains("/") || before.Contains("\"") || before.TrimStart().StartsWith("*"))
							continue;
						var sb = new System.Text.StringBuilder();
						for (int x = 0; x < 100; x++)
						{
							var c = content[i+6+x];
							// A name stops at the first character that is neither a letter, a
							// digit nor an underscore, so "Foo<T>" yields "Foo" and "Foo : Bar"
							// yields "Foo".
							if ((char.IsLetterOrDigit(c) && c != ' ' && c != ':' && c != '<') || c == '_')
							{
								sb.Append(c);
							}
							else break;
						}
						classList.Add(sb.ToString());
					}

					// Extract namespace
					var nsSb = new System.Text.StringBuilder();
					// Reads the dotted name from ten characters after the first "namespace", so
					// "A.B" yields "A.B".
					var nsi = content.IndexOf("namespace");
					for (int x = nsi; x < nsi+100; x++)
					{
						var c = content[x+10];
						if (char.IsLetterOrDigit(c) || c == '_' || c == '.')
							nsSb.Append(c);
						else break;
					}
					var ns = nsSb.ToString();

					// Load the assembly.
					var dependencies = new Dictionary<string, List<string>>();
					var assembly = Mono.Cecil.AssemblyDefinition.ReadAssembly(assemblyPath);
					var usageCache = new Dictionary<string, List<string>>();

					foreach (Mono.Cecil.TypeDefinition type in assembly.MainModule.Types)
					{
						// Only analyse the class declared in the file
						if (type.Name != classList[0])
							continue;

						// All property names are seeded first so the getter scan below can tell a
						// property of this class from a property of another object.
						foreach (Mono.Cecil.PropertyDefinition prop in type.Properties)
						{
							if (!usageCache.ContainsKey(prop.Name))
								usageCache.Add(prop.Name, new List<string>());
						}

						foreach (Mono.Cecil.PropertyDefinition prop in type.Properties)
						{
							// A property without a getter, or with an abstract one, reads nothing.
							if (prop.GetMethod == null || !prop.GetMethod.HasBody)
								continue;
							var body = prop.GetMethod.Body;
							for (int x = 0; x < body.Instructions.Count; x++)
							{
								var ins = body.Instructions[x];
								if (ins.Operand != null)
								{
									var opStr = ins.Operand.ToString();
									// Operand text of a method reference ends in "::get_Name()";
									// the part after "::" identifies the getter called. A getter
									// with parameters, such as an indexer's get_Item(System.Int32),
									// reads no property.
									var index = opStr.LastIndexOf("::");
									if (index != -1)
									{
										var calledMember = opStr.Substring(index+2);
										if (calledMember.StartsWith("get_") && calledMember.EndsWith("()"))
										{
											// This is a dependency.
											var propName = calledMember.Replace("get_", "").Replace("()", "");
											if (usageCache.ContainsKey(propName))
											{
												if (!usageCache[prop.Name].Contains(propName))
													usageCache[prop.Name].Add(propName);
											}
											else
											{
												var sb = new System.Text.StringBuilder();
												// A getter on another object is prefixed by the
												// chain of field loads that lead to it, walked
												// backwards, so ldfld a, ldfld b, call get_C gives
												// "a.b.C".
												for (int pos = x - 1; pos >= 0; pos--)
												{
													var stackInstruction = body.Instructions[pos];
													if (stackInstruction.OpCode.Name == "ldfld")
													{
														var propOpStr = stackInstruction.Operand.ToString();
														propOpStr = propOpStr.Substring(propOpStr.LastIndexOf("::") + 2);
														sb.Insert(0, "." + propOpStr);
													}
													else break;
												}
												sb.Append("." + propName);
												// Substring(1) drops the leading dot; with no field
												// loads the key is just the property name.
												var resolvedPropName = sb.ToString().Substring(1);
												if (!dependencies.ContainsKey(resolvedPropName))
													dependencies.Add(resolvedPropName, new List<string>());
												if (!dependencies[resolvedPropName].Contains(prop.Name))
													dependencies[resolvedPropName].Add(prop.Name);
											}
										}
									}
								}
							}
						}

						// Now get all of the raise events that we can find.
						var dependents = new Dictionary<string, List<string>>();
						// Inverts usageCache: usageCache maps a property to the properties its
						// getter reads, dependents maps a read property to the properties that
						// read it. If FullName reads First and Last, dependents gets First to
						// [FullName] and Last to [FullName].
						foreach (var key in usageCache.Keys)
						{
							foreach (var item in usageCache[key])
							{
								if (!dependents.ContainsKey(item))
									dependents.Add(item, new List<string>());
								dependents[item].Add(key);
							}
						}
						
						// Write the supporting file.
						var fileName = System.IO.Path.GetFileName(classFileName);
						// The marker goes before the last dot, so "Person.cs" becomes
						// "Person.Deps.cs".
						var supportName = fileName.Insert(fileName.LastIndexOf('.'), ".Deps");
						// Only the file name at the end of the path is replaced.
						var supportPath = classFileName.Remove(classFileName.Length - fileName.Length) + supportName;

						var currentAssembly = System.Reflection.Assembly.GetExecutingAssembly();
						// The resource name must match the embedded template's namespace and file
						// name exactly, or the stream is null and reading it throws.
						var sr = new System.IO.StreamReader(currentAssembly.GetManifestResourceStream("CodeGenUtils.DependencyAnalyser.Template.txt"));
						var txt = sr.ReadToEnd();
						sr.Dispose();
						txt = txt.Replace("<%Class%>", classList[0]);
						txt = txt.Replace("<%Namespace%>", ns);
						var depsSb = new System.Text.StringBuilder();
						foreach (var depKey in dependents.Keys)
						{
							if (dependents[depKey].Count > 0)
							{
								// Emits lines such as dependencies.Add("First", new [] {
								// "FullName" }); for each property that others read.
								depsSb.Append("      dependencies.Add(\"" + depKey + "\", new [] { ");
								for (int i = 0; i < dependents[depKey].Count; i++)
								{
									depsSb.Append("\"" + dependents[depKey][i] + "\"");
									if (i + 1 != dependents[depKey].Count)
										depsSb.Append(", ");
								}
								depsSb.AppendLine(" });");
							}
						}
						txt = txt.Replace("<%Deps%>", depsSb.ToString());

						var handlersSb = new System.Text.StringBuilder();
						foreach (var depKey in dependencies.Keys)
						{
							if (dependencies[depKey].Count > 0)
							{
								handlersSb.AppendLine("      // Notify controls of changes in " + depKey);
								// Each external chain such as "a.b.C" needs a matching
								// "a.b.CChanged" event in the generated class, and its handler
								// raises a notification for every local property that reads it.
								handlersSb.AppendLine("      " + depKey + "Changed += delegate(object sender, System.EventArgs e) {");
								foreach (var dependee in dependencies[depKey])
								{
									handlersSb.AppendFormat("        NotifyPropertyChanged(\"{0}\");{1}", dependee, System.Environment.NewLine);
								}
								handlersSb.AppendLine("      };");
							}
						}
						txt = txt.Replace("<%Handlers%>", handlersSb.ToString());

						// The companion file is rebuilt from scratch on every run, so edits made
						// to it by hand are lost.
						if (System.IO.File.Exists(supportPath))
							System.IO.File.Delete(supportPath);
						System.IO.File.WriteAllText(supportPath, txt);
						// Added under the source file, so it shows nested beneath that file in
						// Solution Explorer.
						se.ProjectItem.ProjectItems.AddFromFile(supportPath);
					}
				}
				catch (Exception ex)
				{
					System.Windows.Forms.MessageBox.Show(ex.ToString());
				}
			}
		}

		private void ShowClasses()
		{
			new CodeGenUtils.DependencyAnalyser.ClassForm(app, addIn).Show();
		}

		private static string GetProjectProperty(string propertyName, Properties properties)
		{
			foreach (Property p in properties)
			{
				if (p.Name == propertyName)
				{
					// Throws when the property exists but its value is null; an absent property
					// returns null, which then makes Path.Combine throw.
					return p.Value.ToString();
				}
			}
			return null;
		}

		private EnvDTE.Project GetProject(EnvDTE.SelectedItem se)
		{
			foreach (Project p in app.DTE.Solution.Projects)
			{
				if (ContainItem(p, p.ProjectItems, se.ProjectItem))
					return p;
			}
			return null;
		}

		private static bool ContainItem(EnvDTE.Project p, EnvDTE.ProjectItems items, EnvDTE.ProjectItem projectItem)
		{
			foreach (EnvDTE.ProjectItem item in items)
			{
				// Matches only the same item object, searching the items' children recursively.
				if (item == projectItem)
					return true;
				if (ContainItem(p, item.ProjectItems, projectItem))
					return true;
			}
			return false;
		}
	}
}
