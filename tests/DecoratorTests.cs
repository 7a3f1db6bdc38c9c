/*
 * Checks the decorator generator end to end: source files are parsed into classes, built into one
 * decorator type, printed back as C# and searched for expected fragments. Every test goes through
 * Decorate, so all assertions depend on the layout CSharpCodeProvider prints.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using Garnoza.Workflow.Example;
using Microsoft.CSharp;
using Xunit;

namespace CodeGen.Tests
{
    public class DecoratorTests
    {
        /// <summary>
        /// Four directory levels up from the test binaries; the test data folder is found relative
        /// to it.
        /// </summary>
        internal static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

        /// <summary>
        /// useFluency goes straight to Program.Build; as the tests show, with it on a forwarded
        /// call returns this, with it off it returns the wrapped result.
        /// </summary>
        static string Decorate(bool useFluency, params string[] files)
        {
            var writer = new StringWriter();
            new CSharpCodeProvider().GenerateCodeFromType(Program.Build(Program.ParseClasses(files), useFluency), writer, new CodeGeneratorOptions());
            return writer.ToString();
        }

        /// <summary>
        /// Wraps the snippet in a Sample namespace and writes it to a temporary file, so snippets
        /// take the same file-based path as the test data.
        /// </summary>
        static string DecorateSource(string source, bool useFluency = true)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "namespace Sample {" + source + "}");
            return Decorate(useFluency, file);
        }

        [Fact]
        public void BuildsTheDecoratorOfTheTestData()
        {
            var code = Decorate(true, Directory.GetFiles(Path.Combine(Root, "001_TestData/src"), "*.cs", SearchOption.AllDirectories));
            Assert.Contains("readonly Chainable chainable;", code);
            Assert.Contains("readonly Counter counter;", code);
            Assert.Contains("this.myEntity = myEntity;", code);
            // The newline and eight-space indent come from the provider's default options; other
            // CodeGeneratorOptions would break this match.
            Assert.Contains("public Decorator Stuff() {\n        chainable.Stuff();\n        return this;", code);
            Assert.Contains("return myEntity.State;", code);
            Assert.Contains("numberHolder.Number = value;", code);
            Assert.Contains("return counter.Value;", code);
        }

        [Fact]
        public void TakesOnlyInstanceClassesAndVisibleMembers()
        {
            var code = DecorateSource("static class Tools { public static int Twice(int x) { return 2 * x; } }" +
                "class Box { public int Size; int hidden; public static int Count() { return 0; } private void Secret() { } protected int Guarded { get; set; } internal void Open() { } }" +
                "class Box<T> { }");
            // A static class gets no field, yet its static methods are still forwarded through the
            // class name.
            Assert.DoesNotContain("Tools tools", code);
            Assert.Contains("return Tools.Twice(x);", code);
            // Box and Box<T> share a name but each gets its own constructor parameter; the generic
            // one prints as Box<>.
            Assert.Contains("Decorator(Box box, Box<> box)", code);
            Assert.Contains("readonly Box<> box;", code);
            Assert.Contains("return Box.Count();", code);
            Assert.Contains("box.Open();", code);
            Assert.Contains("return box.Size;", code);
            // Private fields and private or protected members must not appear anywhere in the
            // output.
            Assert.DoesNotContain("hidden", code);
            Assert.DoesNotContain("Secret", code);
            Assert.DoesNotContain("Guarded", code);
        }

        [Fact]
        public void ForwardsCallsAndAccessors()
        {
            var code = DecorateSource("class Chain { public Chain Next() { return this; } public void Swap(ref int a, out int b, int c) { b = a; }" +
                " public abstract int Fixed { get; } public virtual int Open { get; set; } }", false);
            Assert.Contains("public Chain Next() {\n        return chain.Next();", code);
            // The ref and out modifiers must survive forwarding.
            Assert.Contains("chain.Swap(ref a, out b, c);", code);
            Assert.Contains("return chain.Fixed;", code);
            Assert.Contains("return chain.Open;", code);
            Assert.Contains("chain.Open = value;", code);
        }
    }
}
