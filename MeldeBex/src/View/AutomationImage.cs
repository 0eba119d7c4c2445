using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace MeldeBex.View
{
    /// <summary>
    /// UIA (User Interface Automation) doesn't pick up Images as they are not focusable.
    /// This class is a modification of the Image class but one that will be seen by UIA
    /// </summary>
    public class AutomationImage : Image
    {
    /// <summary>
    /// Returns class-specific System.Windows.Automation.Peers.ImageAutomationPeer
    /// implementation.
    /// </summary>
    /// <returns>
    ///     The type-specific System.Windows.Automation.Peers.AutomationPeer subclass to
    ///     return.
    /// </returns>
    protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ModifiedImageAutomationPeer(this);
        }

        /// <summary>
        /// This image reports the Button control type, so screen readers announce it as something
        /// the user can act on.
        /// </summary>
        private class ModifiedImageAutomationPeer : ImageAutomationPeer
        {

            public ModifiedImageAutomationPeer(Image image) : base(image)
            {
            }

            protected override AutomationControlType GetAutomationControlTypeCore()
            {
                return AutomationControlType.Button;
            }

        }
    }
}
