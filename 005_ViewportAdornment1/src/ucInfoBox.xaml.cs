/*
 * Code-behind for a WPF panel that displays the statistics from a CodeInfoTracker. The
 * parameterised constructor only stores the tracker. Figures are computed when the Loaded handler
 * runs and again whenever the owner calls UpdateInfo with a newer tracker.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;

namespace ViewportAdornment1 {
    /// <summary>
    /// Interaction logic for ucInfoBox.xaml
    /// </summary>
    public partial class ucInfoBox : UserControl {
        CodeInfoTracker _cinfo;
        CodeInfoTracker.Calculators _calculator;
        public ucInfoBox() {
            InitializeComponent();
        }
        public ucInfoBox(CodeInfoTracker cinfo)
            : this() {
            this._cinfo = cinfo;
        }

        /// <summary>
        /// Uses the tracker given to the constructor; a control built with the parameterless
        /// constructor has none here.
        /// </summary>
        void UserControl_Loaded(object sender, RoutedEventArgs e) {
            UpdateInfo(_cinfo);
        }

        public void UpdateInfo(CodeInfoTracker info) {
            // Each call recomputes everything from the given tracker. The tracker is not stored in
            // _cinfo, so a later Loaded event goes back to the constructor's tracker.
            _calculator = info.PerformCalculate();
            txtNoLines.Text = String.Format("No of Lines : {0}", _calculator.no_of_lines);
            txtNoCharacters.Text = String.Format("No of Characters : {0}", _calculator.no_of_characters);
            txtFileSize.Text = String.Format("Total File Size : {0}", _calculator.totalfilesize);

            StringBuilder sb = new StringBuilder();
            // Lists only non-zero counts, each followed by "\n\r", in a fixed order: interfaces,
            // namespaces, classes, methods, properties, fields, comments.
            if (_calculator.interfaces != 0)
                sb.AppendFormat("Interfaces : {0}\n\r", _calculator.interfaces);
            if (_calculator.namespaces != 0)
                sb.AppendFormat("NameSpaces : {0}\n\r", _calculator.namespaces);
            if (_calculator.classes != 0)
                sb.AppendFormat("Classes : {0}\n\r", _calculator.classes);
            if (_calculator.methods != 0)
                sb.AppendFormat("Methods : {0}\n\r", _calculator.methods);
            if (_calculator.properties != 0)
                sb.AppendFormat("Properties : {0}\n\r", _calculator.properties);
            if (_calculator.fields != 0)
                sb.AppendFormat("Fields : {0}\n\r", _calculator.fields);
            if (_calculator.comments != 0)
                sb.AppendFormat("Comments : {0}\n\r", _calculator.comments);
            // When every count is zero, for example for text that is neither C# nor Visual Basic,
            // the block is emptied and collapsed so it takes no space.
            if (sb.Length > 0) {
                txtClassInfo.Visibility = Visibility.Visible;
                txtClassInfo.Text = sb.ToString();
            }
            else {
                txtClassInfo.Text = "";
                txtClassInfo.Visibility = Visibility.Collapsed;
            }
        }
    }
}
