/*
 * Turns a cell's tooltip on only when the attached element's text is too wide for its
 * DataGridCell. On attach, and again whenever MVVM Light's default Messenger delivers the string
 * "SwitchToolTip", ProccessToolTip reads the element's text and measures it with a tooltip
 * TextBlock's font. It then compares that width with the cell's ActualWidth.
 * GridColumnSettingsBehavior sends the message after a column resize is saved, so the choice is
 * remade at the new widths.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using OrderProcess.Helpers;
using System.Windows.Interactivity;
using GalaSoft.MvvmLight.Messaging;

namespace OrderProcess {
    public class AutoToolTipHelper : Behavior<FrameworkElement> {

        bool IsAdded;
        ToolTip ToolTipSw { get; set; }
        public string ValueMember { get; set; }

        protected override void OnAttached() {

                ProccessToolTip();
            // Every string message on the default Messenger reaches this handler, so anything
            // other than "SwitchToolTip" is ignored; the registration is keyed by this instance
            // and removed in OnDetaching.
            Messenger.Default.Register<string>(this, str => {
                if (str != "SwitchToolTip") return;
                ProccessToolTip();
            });
        }

        protected override void OnDetaching() {
            Messenger.Default.Unregister<string>(this);
            base.OnDetaching();
        }

        private void ProccessToolTip() {
            var targetElement = AssociatedObject;
            var toolTip = ToolTipService.GetToolTip(targetElement) as ToolTip;
            // The first TextBlock with a non-empty Name among the tooltip content's visual
            // descendants supplies the font the text is measured with.
            var textBlock = (toolTip.Content as FrameworkElement).GetVisualDescendants().OfType<TextBlock>().FirstOrDefault(c => c.Name != "");
            0.1.InvokeAfterSec(() => {
                var text = GetContentText(targetElement);
                var fontSize = GetSizeOfText(text, textBlock);
                var cell = AssociatedObject.GetVisualAncestors().OfType<DataGridCell>().FirstOrDefault();
                if (cell == null) return;
                // The 10 is a margin: text 95 wide in a cell 100 wide gives 105 > 100 and enables
                // the tooltip, while text 85 wide gives 95 and closes and disables it.
                if (fontSize.Width + 10 > cell.ActualWidth) {
                    ToolTipService.SetIsEnabled(targetElement, true);
                }
                else {
                    toolTip.IsOpen = false;
                    ToolTipService.SetIsEnabled(targetElement, false);
                }
            });
        }


        private string GetContentText(FrameworkElement c) {
            if (c is TextBlock)
                return (c as TextBlock).Text;
            else if (c is ContentControl)
                return (c as ContentControl).Content.ToString();
            else if (c is ComboBox)
                return c.Tag.ToString();
            throw new NotImplementedException();
        }


        private Size GetSizeOfText(string text, TextBlock textBlock) {
            var formattedText = new FormattedText(
                text,
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                textBlock.FontSize,
                Brushes.Black // This brush does not matter since we use the geometry of the text. 
            );
            return new Size(formattedText.Width, formattedText.Height);
        }
    }
}
