/*
 * Computes size and structure statistics for the text of an editor view. The constructor copies
 * the whole snapshot text once. PerformCalculate then picks a strategy from the buffer's content
 * type. C# text is lexed and parsed into a syntax tree whose namespaces and classes are tallied,
 * and Visual Basic text is scanned with block regexes. Any other type gets only the character,
 * line and size figures. Results come back as a Calculators value.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System;
using DDW;
using System.IO;
using DDW.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;

namespace ViewportAdornment1 {
    public class CodeInfoTracker {
        IWpfTextView _view;
        string _code = string.Empty;
        public CodeInfoTracker(IWpfTextView view) {
            _view = view;
            _code = _view.TextSnapshot.GetText();
        }

        public enum Language {
            CSharp,
            VisualBasic,
            Indeterminate
        }

        internal Language DetectLanguage {
            get {
                // Compares the content type's display name with "CSHARP" and "BASIC" ignoring
                // case; any other name yields Indeterminate.
                var contenttype = _view.FormattedLineSource.TextAndAdornmentSequencer.SourceBuffer.ContentType.DisplayName;

                if (contenttype.Equals("CSHARP", StringComparison.InvariantCultureIgnoreCase)) {
                    return Language.CSharp;
                }
                else if (contenttype.Equals("BASIC", StringComparison.InvariantCultureIgnoreCase)) {
                    return Language.VisualBasic;
                }

                return Language.Indeterminate;
            }
        }

        private int CountLinesInString(string s) {
            // Counts newline characters plus one, so "" gives 1 and "a\nb\n" gives 3.
            int count = 1;
            int start = 0;
            while ((start = s.IndexOf('\n', start)) != -1) {
                count++;
                start++;
            }
            return count;
        }

        public Calculators PerformCalculate() {
            // default() zeroes every field, including comments, which the code below only adds to.
            Calculators calc = default(Calculators);
            calc.classes = 0;
            calc.namespaces = 0;
            calc.properties = 0;
            calc.methods = 0;
            calc.interfaces = 0;
            calc.fields = 0;
            if (DetectLanguage == Language.CSharp) {
                try {
                    // Parses the text copied at construction, not the view's current snapshot.
                    var unit = ParseUnit();
                    calc.namespaces = unit.Namespaces.Count;
                    foreach (var nmspace in unit.Namespaces) {
                        calc.comments += nmspace.Comment.Count();
                        calc.classes += nmspace.Classes.Count;
                        calc.interfaces += nmspace.Interfaces.Count;
                        foreach (var cls in nmspace.Classes) {
                            calc.comments += cls.Comment.Count();
                            calc.methods += cls.Methods.Count;
                            calc.properties += cls.Properties.Count;
                            // Interfaces declared in classes are added to the same total as
                            // namespace-level interfaces.
                            calc.interfaces += cls.Interfaces.Count;
                            calc.fields += cls.Fields.Count;
                        }
                    }
                }
                catch {
                }
            }
            else if (DetectLanguage == Language.VisualBasic) {
                // With Singleline the lazy group can span lines. Each match runs from a keyword to
                // the nearest following End form, and matches never overlap. Keywords are matched
                // case-sensitively and without word boundaries.
                Regex nameSpaceRegex = new Regex("Namespace(.*?)End\\sNamespace", RegexOptions.Singleline);
                calc.namespaces += nameSpaceRegex.Matches(_code).Count;
                Regex classRegex = new Regex("Class(.*?)End\\sClass", RegexOptions.Singleline);
                calc.classes += classRegex.Matches(_code).Count;
                Regex subRegex = new Regex("Sub(.*?)End\\sSub", RegexOptions.Singleline);
                // Sub and Function blocks are both counted as methods.
                calc.methods += subRegex.Matches(_code).Count;
                Regex functionRegex = new Regex("Function(.*?)End\\sFunction", RegexOptions.Singleline);
                calc.methods += functionRegex.Matches(_code).Count;
                Regex propertyRegex = new Regex("Property(.*?)End\\sProperty", RegexOptions.Singleline);
                calc.properties += propertyRegex.Matches(_code).Count;
            }
            // These three figures are filled for every language.
            calc.no_of_characters = _code.Length;
            calc.no_of_lines = CountLinesInString(_code);
            calc.totalfilesize = CalculateFileSize(_code.Length);
            return calc;
        }



        /// <summary>
        /// Fills only the size figures and leaves every structure count at zero.
        /// </summary>
        public Calculators PerformCalculateSimple() {
            return new Calculators() {
                no_of_characters = _code.Length,
                no_of_lines = CountLinesInString(_code),
                totalfilesize = CalculateFileSize(_code.Length)
            };
        }

        /// <summary>
        /// The caller passes the character count, which is treated as the byte count. For example,
        /// 500 gives "500 Bytes", 1536 gives 1536/1024.0 = "1.5 KB", and 1048576 gives "1 MB".
        /// </summary>
        string CalculateFileSize(int byteCount) {
            String size = "0 Bytes";
            if (byteCount >= 1048576)
                size = String.Format("{0:##.##} MB", byteCount / 1048576.0);
            else if (byteCount >= 1024)
                size = String.Format("{0:##.##} KB", byteCount / 1024.0);
            else
                size = String.Format("{0} Bytes", byteCount);
            return size;
        }

        CompilationUnitNode ParseUnit() {
            // The text is encoded as UTF-8, which is the StreamReader's default encoding, so the
            // lexer reads back the same characters.
            var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(_code));
            var streamReader = new StreamReader(memoryStream);
            var lexer = new Lexer(streamReader);
            TokenCollection tokens = lexer.Lex();
            Parser p = new Parser("CurrentFile");
            // The parser receives the string literals the lexer collected along with the token
            // list.
            return p.Parse(tokens, lexer.StringLiterals);
        }

        /// <summary>
        /// totalfilesize holds the formatted text from CalculateFileSize, not a number.
        /// </summary>
        public struct Calculators {
            public int classes;
            public int namespaces;
            public int properties;
            public int methods;
            public int interfaces;
            public int fields;
            public int comments;
            public int no_of_lines;
            public int no_of_characters;
            public String totalfilesize;
        }
    }
}
