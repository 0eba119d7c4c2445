using System;
using System.Collections.Generic;

namespace SmartStartInterfaces
{
    /// <summary>
    /// Content and options for a prompt dialog.
    /// </summary>
    public interface IPromptDialogData
    {
        /// <summary>
        /// When false only Button1Text is used.
        /// </summary>
        bool IsTwoButton { get; set; }
        string HeaderText { get; set; }
        string BodyText { get; set; }
        string Button1Text { get; set; }
        string Button2Text { get; set; }
        /// <summary>
        /// IsDoNotShowAgain shows the checkbox; DoNotShowAgain holds its value.
        /// </summary>
        bool IsDoNotShowAgain { get; set; }
        bool DoNotShowAgain { get; set; }
        string HyperlinkText { get; set; }

        /// <summary>
        /// Optional single option shown with OptionText and stored in OptionValue.
        /// </summary>
        string OptionText { get; set; }
        bool OptionValue { get; set; }

        List<IChoice> Choices { get; set; }

        /// <summary>
        /// Called when the selected choice changes, with the choice as its argument.
        /// </summary>
        Action<object> ChoiceChanged { get; set; }

        /// <summary>
        /// Used only when Button1Text is the update text: show the shield image on Button1, and
        /// give its image and its text their margins.
        /// </summary>
        bool ISDialogShieldIconVisibility { get; set; }
        bool IsDialogButton1ImageMargin { get; set; }
        bool IsDialogButton1TextMargin { get; set; }
    }
}
