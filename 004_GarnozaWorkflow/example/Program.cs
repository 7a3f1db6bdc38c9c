/*
 * Parses each C# file named on the command line into DDW class nodes, hands all of them to the
 * BuildDecorator workflow, and prints the type declaration that the workflow fills in as C#
 * source. Build creates an empty Decorator declaration, passes it to the workflow among its
 * arguments, and returns that same object, so the printed result depends on the workflow changing
 * the declaration it was given.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using Microsoft.CSharp;
using System.Workflow.Runtime;

namespace Garnoza.Workflow.Example
{
    /// <summary>
    /// Does what a host of BuildDecorator does: parses the .cs files named on the command line,
    /// runs the workflow over their classes and prints the decorator as C#.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var decorator = Build(ParseClasses(args), true);
            new CSharpCodeProvider().GenerateCodeFromType(decorator, Console.Out, new CodeGeneratorOptions());
        }

        public static List<DDW.ClassNode> ParseClasses(IEnumerable<string> files)
        {
            var classes = new List<DDW.ClassNode>();
            foreach (var file in files)
            {
                // The file is read whole into memory first, so the reader the lexer gets does not
                // keep the file itself open.
                var lexer = new DDW.Lexer(new StreamReader(new MemoryStream(File.ReadAllBytes(file))));
                var tokens = lexer.Lex();
                foreach (var ns in new DDW.Parser(file).Parse(tokens, lexer.StringLiterals).Namespaces)
                    classes.AddRange(ns.Classes);
            }
            return classes;
        }

        public static CodeTypeDeclaration Build(IEnumerable<DDW.ClassNode> classes, bool useFluency)
        {
            var decorator = new CodeTypeDeclaration("Decorator");
            // Each key names a public property of BuildDecorator; starting the instance sets those
            // properties from these values before it runs.
            var arguments = new Dictionary<string, object> { { "Classes", classes }, { "Decorator", decorator }, { "UseFluency", useFluency } };
            new WorkflowRuntime().CreateWorkflow(typeof(BuildDecorator), arguments).Start();
            return decorator;
        }
    }
}
