/*
 * A text button that holds an on/off value: each tap flips the value and rebuilds the label as
 * "option: On" or "option: Off" before calling the base, so Tapped handlers already see the new
 * label.
 */
using System;
using Microsoft.Xna.Framework;
using GameStateManagement;

namespace MatchRemoveGame2NameSpace
{
    class BooleanTextButton : TextButton
    {
        private string option;
        private bool value;

        public BooleanTextButton(string option, bool value)
            : base(option)
        {
            this.option = option;
            this.value = value;
            GenerateText();
        }

        protected override void OnTapped()
        {
            value = !value;
            GenerateText();
            base.OnTapped();
        }

        private void GenerateText()
        {
            this.Text = String.Format("{0}: {1}", option, value ? "On" : "Off");
        }
    }
}
