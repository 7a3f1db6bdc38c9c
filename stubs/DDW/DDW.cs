// Stand-in for the C# parser that the code names DDW, which can't be had here. It holds only the
// members that ClassForm, BuildDecorator and CodeInfoTracker call, and hands the lexing and parsing
// to Roslyn (Microsoft.CodeAnalysis.CSharp).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DDW.Collections;

namespace DDW.Collections
{
    public class TokenCollection : List<SyntaxToken>
    {
    }
}

namespace DDW
{
    public class Lexer
    {
        readonly TextReader reader;

        public Lexer(StreamReader reader)
        {
            this.reader = reader;
        }

        public List<string> StringLiterals { get; } = new List<string>();

        public TokenCollection Lex()
        {
            var tokens = new TokenCollection();
            tokens.AddRange(SyntaxFactory.ParseTokens(reader.ReadToEnd()));
            StringLiterals.AddRange(tokens.Where(t => t.IsKind(SyntaxKind.StringLiteralToken)).Select(t => t.ValueText));
            return tokens;
        }
    }

    public class Parser
    {
        readonly string fileName;

        public Parser(string fileName)
        {
            this.fileName = fileName;
        }

        public CompilationUnitNode Parse(TokenCollection tokens, List<string> stringLiterals)
        {
            var text = string.Concat(tokens.Select(t => t.ToFullString()));
            var root = CSharpSyntaxTree.ParseText(text).GetRoot();
            var error = root.GetDiagnostics().FirstOrDefault(d => d.Severity == DiagnosticSeverity.Error);
            if (error != null)
                throw new FormatException(string.Format("{0}({1}): {2}", fileName, error.Location.GetLineSpan().StartLinePosition.Line + 1, error.GetMessage()));
            var unit = new CompilationUnitNode();
            foreach (var ns in root.DescendantNodes().OfType<BaseNamespaceDeclarationSyntax>())
            {
                var node = new NamespaceNode { Comment = Comments(ns) };
                node.Classes.AddRange(ns.Members.OfType<ClassDeclarationSyntax>().Select(Class));
                node.Interfaces.AddRange(ns.Members.OfType<InterfaceDeclarationSyntax>().Select(i => new InterfaceNode()));
                unit.Namespaces.Add(node);
            }
            return unit;
        }

        static ClassNode Class(ClassDeclarationSyntax c)
        {
            var node = new ClassNode
            {
                Name = Name(c.Identifier, c.TypeParameterList),
                Modifiers = Modifiers(c.Modifiers),
                GenericIndependentIdentifier = c.Identifier.Text + (c.TypeParameterList == null ? "" : "<" + new string(',', c.TypeParameterList.Parameters.Count - 1) + ">"),
                Comment = Comments(c)
            };
            foreach (var m in c.Members.OfType<MethodDeclarationSyntax>())
            {
                var method = new MethodNode { Modifiers = Modifiers(m.Modifiers), Type = Type(m.ReturnType) };
                method.Names.Add(Name(m.Identifier, m.TypeParameterList));
                method.Params.AddRange(m.ParameterList.Parameters.Select(p => new ParamDeclNode
                {
                    Type = Type(p.Type),
                    Name = p.Identifier.Text,
                    Modifiers = p.Modifiers.Aggregate(PSC.StorageClassSpec.None, (all, k) => all | Parse(k, PSC.StorageClassSpec.None))
                }));
                node.Methods.Add(method);
            }
            foreach (var p in c.Members.OfType<PropertyDeclarationSyntax>())
            {
                var property = new PropertyNode { Modifiers = Modifiers(p.Modifiers), Type = Type(p.Type) };
                property.Names.Add(Name(p.Identifier, null));
                foreach (var a in p.AccessorList?.Accessors ?? default(SyntaxList<AccessorDeclarationSyntax>))
                {
                    if (a.IsKind(SyntaxKind.GetAccessorDeclaration)) property.Getter = new AccessorNode();
                    else property.Setter = new AccessorNode();
                }
                if (p.ExpressionBody != null)
                    property.Getter = new AccessorNode();
                node.Properties.Add(property);
            }
            foreach (var f in c.Members.OfType<FieldDeclarationSyntax>())
            {
                var field = new FieldNode { Modifiers = Modifiers(f.Modifiers), Type = Type(f.Declaration.Type) };
                field.Names.AddRange(f.Declaration.Variables.Select(v => Name(v.Identifier, null)));
                node.Fields.Add(field);
            }
            node.Interfaces.AddRange(c.Members.OfType<InterfaceDeclarationSyntax>().Select(i => new InterfaceNode()));
            return node;
        }

        static IdentifierNode Name(SyntaxToken identifier, TypeParameterListSyntax typeParameters)
        {
            return new IdentifierNode { Identifier = identifier.Text, GenericIdentifier = identifier.Text + typeParameters };
        }

        static TypeNode Type(TypeSyntax type)
        {
            var text = type.ToString();
            return new TypeNode { GenericIdentifier = text, Identifier = new IdentifierNode { Identifier = text, GenericIdentifier = text } };
        }

        static OOL.StorageClassSpec Modifiers(SyntaxTokenList modifiers)
        {
            return modifiers.Aggregate(OOL.StorageClassSpec.None, (all, k) => all | Parse(k, OOL.StorageClassSpec.None));
        }

        static T Parse<T>(SyntaxToken keyword, T none) where T : struct
        {
            T value;
            return Enum.TryParse(keyword.Text == "internal" ? "Assembly" : keyword.Text, true, out value) ? value : none;
        }

        // Each // or /// line counts one comment, and each /* */ block counts one.
        static List<string> Comments(SyntaxNode node)
        {
            var comments = new List<string>();
            foreach (var trivia in node.GetLeadingTrivia())
            {
                if (trivia.IsKind(SyntaxKind.SingleLineDocumentationCommentTrivia))
                    comments.AddRange(trivia.ToFullString().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
                else if (trivia.IsKind(SyntaxKind.SingleLineCommentTrivia) || trivia.IsKind(SyntaxKind.MultiLineCommentTrivia) || trivia.IsKind(SyntaxKind.MultiLineDocumentationCommentTrivia))
                    comments.Add(trivia.ToFullString());
            }
            return comments;
        }
    }

    public class CompilationUnitNode
    {
        public List<NamespaceNode> Namespaces { get; } = new List<NamespaceNode>();
    }

    public class NamespaceNode
    {
        public List<ClassNode> Classes { get; } = new List<ClassNode>();
        public List<InterfaceNode> Interfaces { get; } = new List<InterfaceNode>();
        public List<string> Comment { get; set; }
    }

    public class InterfaceNode
    {
    }

    public class ClassNode
    {
        public IdentifierNode Name { get; set; }
        public OOL.StorageClassSpec Modifiers { get; set; }
        public string GenericIndependentIdentifier { get; set; }
        public List<MethodNode> Methods { get; } = new List<MethodNode>();
        public List<PropertyNode> Properties { get; } = new List<PropertyNode>();
        public List<FieldNode> Fields { get; } = new List<FieldNode>();
        public List<InterfaceNode> Interfaces { get; } = new List<InterfaceNode>();
        public List<string> Comment { get; set; }
    }

    public class IdentifierNode
    {
        public string Identifier { get; set; }
        public string GenericIdentifier { get; set; }
    }

    public class TypeNode
    {
        public string GenericIdentifier { get; set; }
        public IdentifierNode Identifier { get; set; }
    }

    public abstract class MemberNode
    {
        public OOL.StorageClassSpec Modifiers { get; set; }
        public List<IdentifierNode> Names { get; } = new List<IdentifierNode>();
        public TypeNode Type { get; set; }
    }

    public class MethodNode : MemberNode
    {
        public List<ParamDeclNode> Params { get; } = new List<ParamDeclNode>();
    }

    public class FieldNode : MemberNode
    {
    }

    public class PropertyNode : MemberNode
    {
        public AccessorNode Getter { get; set; }
        public AccessorNode Setter { get; set; }
    }

    public class AccessorNode
    {
    }

    public class ParamDeclNode
    {
        public TypeNode Type { get; set; }
        public string Name { get; set; }
        public PSC.StorageClassSpec Modifiers { get; set; }
    }
}

namespace OOL
{
    // The modifiers of types and members; internal is Assembly.
    [Flags]
    public enum StorageClassSpec
    {
        None = 0, New = 1, Public = 2, Protected = 4, Assembly = 8, Private = 0x10, Abstract = 0x20, Sealed = 0x40,
        Static = 0x80, ReadOnly = 0x100, Volatile = 0x200, Virtual = 0x400, Override = 0x800, Extern = 0x1000,
        Unsafe = 0x2000, Const = 0x4000, Partial = 0x8000, Async = 0x10000, Ref = 0x20000, Required = 0x40000,
        File = 0x80000, Fixed = 0x100000
    }
}

namespace PSC
{
    // The modifiers of parameters.
    [Flags]
    public enum StorageClassSpec
    {
        None = 0, Ref = 1, Out = 2
    }
}
