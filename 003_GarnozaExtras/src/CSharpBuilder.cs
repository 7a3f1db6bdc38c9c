/*
 * Emits C# source text through the base builder's line-append helpers, tracking open blocks on
 * elementStack and the nesting depth in indentLevel. Every Begin method writes a header and an
 * opening brace, raises the indent, and pushes a label. EndScope reverses one of those steps. The
 * stack lets ResolveElementStack close whatever is still open, and ToString calls it, so the
 * returned text always has balanced braces.
 */
using System;

namespace Garnoza.Extras
{
    internal sealed class CSharpBuilder : CodeBuilder
    {
        /// <summary>
        /// Writes a single using directive, for example "using System;", and rejects a null name.
        /// </summary>
        public override CodeBuilder AppendNamespaceImport(string namespaceName)
        {
            if (namespaceName == null) throw new ArgumentNullException("namespaceName");
            this.AppendLine("using " + namespaceName + ";");
            return this;
        }

        public override void ResolveElementStack()
        {
            while (this.elementStack.Count > 0)
                this.EndScope();
        }

        /// <summary>
        /// The level is raised only after the brace is written, and EndScope lowers it before
        /// writing "}", so both braces sit at the header's level.
        /// </summary>
        public override CodeBuilder BeginNamespaceScope(string namespaceName)
        {
            this.AppendFormatLine("namespace {0}", namespaceName);
            this.AppendLine("{");
            ++this.indentLevel;
            this.elementStack.Push("namespace");
            return this;
        }

        public override CodeBuilder BeginClassScope(string className)
        {
            this.AppendFormatLine("class {0}", className);
            this.AppendLine("{");
            ++this.indentLevel;
            this.elementStack.Push("class");
            return this;
        }

        /// <summary>
        /// This is not read-only: it closes all open scopes first, so later appends land outside
        /// them, and a second call returns the same text.
        /// </summary>
        public override string ToString()
        {
            this.ResolveElementStack();
            return this.stringBuilder.ToString();
        }

        public override CodeBuilder BeginScope()
        {
            this.AppendLine("{");
            ++this.indentLevel;
            this.elementStack.Push("scope");
            return this;
        }

        /// <summary>
        /// The label popped here is discarded, so one EndScope closes the innermost block of any
        /// kind.
        /// </summary>
        public override CodeBuilder EndScope()
        {
            this.elementStack.Pop();
            --this.indentLevel;
            this.AppendLine("}");
            return this;
        }

        /// <summary>
        /// The summary is placed on a single "///" line, so line breaks inside it are not prefixed.
        /// </summary>
        public override CodeBuilder AppendXMLSummary(string summary)
        {
            return this.AppendLine("/// <summary>").AppendFormatLine("/// {0}", summary).AppendLine("/// </summary>");
        }

        public override CodeBuilder AppendXMLParamName(string paramName, string summary)
        {
            return this.AppendFormatLine("/// <param name=\"{0}\">{1}</param>", paramName, summary);
        }
    }
}
