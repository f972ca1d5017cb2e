/*
 * Limits a TextBox to letters, digits and underscores by checking typed and pasted text before it
 * reaches the box. Both handlers append the new text to the box's current text and test the result
 * against one pattern, blocking the input if it fails. Pasting anything that is not text is always
 * cancelled. The handlers are hooked when attached and unhooked when detaching.
 */
using Microsoft.Xaml.Behaviors;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Launcher
{
    public sealed class TextInputFilterBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewTextInput += On_preview_text_input;
            DataObject.AddPastingHandler(AssociatedObject, On_pasting);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewTextInput -= On_preview_text_input;
            DataObject.RemovePastingHandler(AssociatedObject, On_pasting);
        }

        void On_preview_text_input(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled keeps the character out of the box; for example, box "ab" plus typed
            // "-" gives "ab-", which fails.
            e.Handled = !Is_valid_input_so_far((sender as TextBox).Text, e.Text);
        }

        void On_pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                var text = e.DataObject.GetData(DataFormats.Text) as string;

                if (!Is_valid_input_so_far((sender as TextBox).Text, text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        static bool Is_valid_input_so_far(string box_text, string new_text_to_evaluate)
        {
            return Regex.IsMatch(box_text + new_text_to_evaluate, "^[_a-zA-Z0-9]*$");
        }
    }
}
