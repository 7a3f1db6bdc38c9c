/*
 * Provides text helpers and Visual Studio automation helpers. The automation helpers walk a
 * project's items to list its .cs files, read project properties, and write a generated file next
 * to the project file. They then add that file to the project and have the IDE format it. The text
 * helpers split text into non-blank lines, strip blank lines and '@' characters, and derive a
 * field name from a type name.
 */
using EnvDTE;
using EnvDTE80;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Garnoza.Extras
{
    static class Util
    {
        public static string[] GetLines(string text)
        {
            // Splitting on each character separately turns "\r\n" into an empty entry, so
            // "a\r\n\r\nb" yields "a", "", "", "", "b" before the filter keeps only "a" and "b".
            // Lines holding only spaces are kept.
            var split = text.Split(new[] { '\r', '\n' });
            return split
                .Where(s => s.Length > 0)
                .ToArray();
        }

        /// <summary>
        /// Files are yielded lazily and depth-first, so each item's own file comes before the files
        /// of its nested items, such as folders or dependent files. The extension test ignores
        /// case.
        /// </summary>
        public static IEnumerable<string> GetFiles(ProjectItems projectItems)
        {
            foreach (ProjectItem item in projectItems)
            {
                // The file-name index of a project item starts at 1, so this reads the item's
                // first file name.
                var fileName = item.get_FileNames(1);
                if (fileName.ToLower().EndsWith(".cs"))
                {
                    yield return fileName;
                }

                foreach (var f in GetFiles(item.ProjectItems))
                    yield return f;


            }

        }

        public static IEnumerable<string> GetProjectFiles(Project p)
        {
            foreach (var f in GetFiles(p.ProjectItems))
            {
                yield return f;
            }
        }

        /// <summary>
        /// Returns the first property with a matching name. When none matches it returns the text
        /// "Not found" rather than null, so callers must compare against that string.
        /// </summary>
        public static string GetProjectProperty(Project project, string propertyName)
        {
            foreach(EnvDTE.Property p in project.Properties)
            {
                if (p.Name == propertyName)
                    return p.Value.ToString();
            }
            return "Not found";
        }

        /// <summary>
        /// For example, "Foo" gives "foo", "F" gives "f", and "foo" gives "_foo". A null or empty
        /// name throws.
        /// </summary>
        public static string MemberName(string typeName)
        {
            if (String.IsNullOrEmpty(typeName))
                throw new ArgumentNullException("typeName");

            return (Char.IsLower(typeName[0]))
                ? "_" + typeName
                : String.Empty + Char.ToLower(typeName[0]) + (typeName.Length > 1 ? typeName.Substring(1) : String.Empty);
        }

        public static string RemoveEmptyLinesAndAt(string s)
        {
            StringReader reader = new StringReader(s);
            StringBuilder sb = new StringBuilder();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Trim().Length != 0)
                {
                    // Every '@' on a kept line is removed, wherever it appears. Each line is ended
                    // with the environment's newline.
                    sb.AppendLine(line.Replace("@",string.Empty));
                }
            }
            return sb.ToString();
        }


        public static void SaveDataAndAddToProject(DTE2 app,  Project project, string nameOfFileNoPath, string content, bool openAndReformat)
        {
            string targetPath = project.FileName;

            // This keeps the project file's directory. A path with no backslash makes LastIndexOf
            // return -1, and Substring then throws.
            targetPath = targetPath.Substring(0, targetPath.LastIndexOf('\\'));

            targetPath = System.IO.Path.Combine(targetPath, nameOfFileNoPath);
            // An existing file at this path is overwritten before it is added to the project.
            System.IO.File.WriteAllText(targetPath, content);


            project.ProjectItems.AddFromFile(targetPath);


            if(openAndReformat)
            {
                Util.OpenAndReformat(app, targetPath, false);

            }



        }

        public static void SpecialReformat(DTE2 app, string filename, bool needsClosing)
        {
            // A document already open under this exact full path is reused, so the same file is
            // not opened twice.
            var docs = app.Documents.Cast<Document>().Where(d => d.FullName == filename);

            var doc = docs.Count() == 0 ? app.OpenFile(Constants.vsViewKindCode, filename).Document : docs.First();
            try
            {
                doc.Activate();
                app.ExecuteCommand("Edit.FormatDocument", string.Empty);
                // The document was activated above, so ActiveDocument here is that document. Any
                // failure in formatting or closing is swallowed.
                if (needsClosing)
                    app.ActiveDocument.Close(vsSaveChanges.vsSaveChangesYes);
            }
            catch
            {
            }

        }

        public static void OpenAndReformat(DTE2 app, string filename, bool saveAndClose)
        {
            // Formatting acts on the active document, so this relies on the newly opened window
            // becoming active. Errors are ignored, as in SpecialReformat.
            app.OpenFile(Constants.vsViewKindCode, filename).Visible = true;
            try
            {
                app.ExecuteCommand("Edit.FormatDocument", "");
                if(saveAndClose)
                   app.ActiveDocument.Close(vsSaveChanges.vsSaveChangesYes);
            }
            catch
            {
            }
        }




    }
}
