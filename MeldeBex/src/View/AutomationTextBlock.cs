/*
 * Makes text blocks visible to UI Automation clients that walk the control view. The control
 * creates a private peer derived from TextBlockAutomationPeer whose only change is to report
 * itself as a control element; everything else is inherited.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace MeldeBex.View
{
    public class AutomationTextBlock : TextBlock
    {
        /// <summary>
        /// Returns class-specific System.Windows.Automation.Peers.TextBlockAutomationPeer
        /// implementation.
        /// </summary>
        /// <returns>
        ///     The type-specific System.Windows.Automation.Peers.AutomationPeer subclass to
        ///     return.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ModifiedTextBlockAutomationPeer(this);
        }

        private class ModifiedTextBlockAutomationPeer : TextBlockAutomationPeer
        {

            public ModifiedTextBlockAutomationPeer(TextBlock textBlock) : base(textBlock)
            {
            }

            /// <summary>
            /// Returning true puts the text block into the control view of the automation tree.
            /// </summary>
            protected override bool IsControlElementCore()
            {
                return true;
            }

        }
    }
}
