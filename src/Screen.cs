/*
 * Plain state holders for one drawn wizard screen, made up of text, an optional alert, a choice
 * list, a check box, buttons, progress and an Escape action. UiButton and UiChoice keep their text
 * plus a Bounds rectangle, which their constructors leave empty until other code assigns it. These
 * classes contain no logic beyond their constructors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace LordaTor.Setup {
    // Кнопка с рисованной геометрией
    internal sealed class UiButton {
        public string Text;
        public ButtonKind Kind;
        public Action Click;
        public Rectangle Bounds;

        public UiButton(string text, ButtonKind kind, Action click) {
            Text = text;
            Kind = kind;
            Click = click;
        }
    }

    internal sealed class UiChoice {
        public string Title;
        public string Note;
        public Rectangle Bounds;

        public UiChoice(string title, string note) {
            Title = title;
            Note = note;
        }
    }

    // Один экран мастера, собранный из рисованных примитивов
    internal sealed class UiScreen {
        public string Name;
        public string Heading;
        public string Body;
        public AlertKind Alert;
        public string AlertText;

        /// <summary>
        /// Starts as an empty list rather than null, as Buttons does, so items can be added
        /// directly.
        /// </summary>
        public List<UiChoice> Choices = new List<UiChoice>();
        /// <summary>
        /// Indexes into Choices and starts at 0, which points at no item while the list is empty.
        /// </summary>
        public int Selected;

        public string CheckText;
        public string CheckNote;
        public string CheckNoteOn;
        public bool Checked;
        public Rectangle CheckBounds;

        public List<UiButton> Buttons = new List<UiButton>();

        public bool ShowProgress;
        public string Step;
        public double Share;

        /// <summary>
        /// Stays null unless assigned.
        /// </summary>
        public Action Escape;
    }
}
