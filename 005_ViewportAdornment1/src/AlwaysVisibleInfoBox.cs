/*
 * Keeps a statistics box pinned near the top-right corner of an editor view. The constructor
 * builds a CodeInfoTracker and the ucInfoBox control. Every layout change replaces the tracker and
 * refreshes the box, and each viewport width or height change re-places the box on the
 * "AlwaysVisibleInfoBox" layer.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.Utilities;
using System.Windows.Controls;

namespace ViewportAdornment1 {
    public class AlwaysVisibleInfoBox {
        ucInfoBox infobox;
        IWpfTextView _view;
        IAdornmentLayer _adornmentLayer;
        CodeInfoTracker _info;
        public AlwaysVisibleInfoBox(IWpfTextView view) {
            _view = view;
            _info = new CodeInfoTracker(view);
            _view.LayoutChanged += OnLayoutChanged;
            PlaceUserControl();
        }

        private void PlaceUserControl() {
            //create UI
            infobox = new ucInfoBox(_info);
            _adornmentLayer = _view.GetAdornmentLayer("AlwaysVisibleInfoBox");
            _view.ViewportHeightChanged += (s, c) => {
                onSizeChange();
            };

            _view.ViewportWidthChanged += (s, c) => {
                onSizeChange();
            };
        }

        /// <summary>
        /// Refreshes the info box when the view layout changes
        /// </summary>
        private void OnLayoutChanged(object sender, TextViewLayoutChangedEventArgs e) {
            // A tracker holds the text captured when it was built, so a new one is needed to see
            // edits.
            _info = new CodeInfoTracker(_view);
            infobox.UpdateInfo(_info);
        }

        public void onSizeChange() {
            // Clearing the layer first keeps the single infobox element from being added twice.
            // For example, a ViewportRight of 1000 puts the box at left 745. ViewportRelative
            // keeps it fixed while the text scrolls.
            _adornmentLayer.RemoveAllAdornments();
             Canvas.SetLeft(infobox, _view.ViewportRight - 255);
              Canvas.SetTop(infobox, _view.ViewportTop + 10);
              _adornmentLayer.AddAdornment(AdornmentPositioningBehavior.ViewportRelative , null, null, infobox, null);

        }
    }
}
