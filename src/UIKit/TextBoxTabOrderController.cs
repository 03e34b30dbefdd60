/*
 * Links text boxes into a tab cycle in the order they are passed. Each box's UserData stores its
 * index. The next and previous events move keyboard focus to the neighbouring box, wrapping at
 * both ends, and select all of its text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.UIKit
{
    public class TextBoxTabOrderController
    {
        private readonly IReadOnlyList<TextBox> textBoxes;
        
        public TextBoxTabOrderController(params TextBox[] textBox)
        {
            textBoxes = textBox.ToList();

            var i = 0;
            
            foreach (var tb in textBoxes)
            {
                // Tab is not typed as a character, and each box is hooked to the next and previous
                // events.
                tb.TabAsChar = false;
                // UserData is overwritten with the box's position and cast back to int by both
                // handlers, so it must keep holding that index.
                tb.UserData = i;

                tb.OnTabNext += Tb_OnTabNext;
                tb.OnTabPrevious += Tb_OnTabPrevious;

                i++;
            }
        }

        private void Tb_OnTabPrevious(object sender, EventArgs e)
        {
            var tb = (TextBox)sender;
            var index = (int)tb.UserData;

            index--;

            // This wraps around. With 3 boxes, previous from index 0 goes to 2, and next from
            // index 2 goes to 0.
            if (index < 0)
            {
                index = textBoxes.Count - 1;
            }
            
            InteractionContext.Keyboard.Focus(textBoxes[index], true);
            textBoxes[index].SelectAll();
        }

        private void Tb_OnTabNext(object sender, EventArgs e)
        {
            var tb = (TextBox)sender;
            var index = (int)tb.UserData;

            index++;

            if (index == textBoxes.Count)
            {
                index = 0;
            }
            
            InteractionContext.Keyboard.Focus(textBoxes[index], true);
            textBoxes[index].SelectAll();
        }
    }
}
